/// <summary>
/// Command "show" that ignores its arguments and sets the tag on the local player's Inventory to
/// "Player".
/// </summary>
class ShowCommand : ConsoleCommand
{
    public ShowCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "show - shows the player to the creatures"; }
    }

    public override void Perform(string[] param)
    {
        console.LocalPlayer.Inventory.tag = "Player";
    }
}
