/// <summary>
/// Command "regen" that ignores its arguments and calls AuthRegen(false) on the local player.
/// </summary>
class RegenCommand : ConsoleCommand
{
    public RegenCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "regen - restore Health, Cold, Hunger"; }
    }

    public override void Perform(string[] param)
    {
        console.LocalPlayer.AuthRegen(false);
    }
}
