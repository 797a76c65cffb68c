/*
 * Command "opentiles" that asks the map controller to open tiles within the integer radius in
 * param[1] around the local player's position, on behalf of that player's UID.
 */
using UnityEngine;

public class OpenTilesCommand : ConsoleCommand
{
    public OpenTilesCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "opentiles <radius> - open tiles in radius"; }
    }

    public override void Perform(string[] param)
    {
        var radius = int.Parse(param[1]);
        console.Locator.ObjectCreator.MapController.OpenPosition(console.LocalPlayer.UID,
            console.LocalPlayer.Position, radius);
    }
}
