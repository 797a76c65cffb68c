/// <summary>
/// Grants the local player the "Map" skill at level 1 and reveals every map tile for the player's
/// UID; no arguments are read.
/// </summary>
internal class MapCommand : ConsoleCommand
{
    public override string Description => "map [isColor=false] - open all tiles of the map and can fill by colors";

    public MapCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        Player localPlayer = console.LocalPlayer;
        localPlayer.Skills.AuthAddSkill("Map", 1);
        localPlayer.Locator.ObjectCreator.MapController.OpenAllTiles(localPlayer.UID);
    }
}
