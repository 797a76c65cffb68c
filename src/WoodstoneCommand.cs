/// <summary>
/// Command "woodstone" that ignores its arguments and adds 240 Wood and 240 Stone to the local
/// player's inventory through AuthAdd.
/// </summary>
class WoodstoneCommand : ConsoleCommand
{
    public WoodstoneCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "woodstone - add 240 wood and 240 stone"; }
    }

    public override void Perform(string[] param)
    {
        var inventory = console.LocalPlayer.Inventory;
        inventory.AuthAdd(new Item("Wood", 240));
        inventory.AuthAdd(new Item("Stone", 240));
    }
}
