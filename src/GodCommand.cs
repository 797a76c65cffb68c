/// <summary>
/// Toggles god mode on the local player and prints the resulting state; ToggleGodeMode returning
/// true is reported as on and false as off.
/// </summary>
internal class GodCommand : ConsoleCommand
{
    public override string Description => "tgm - toggle God mode";

    public GodCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        if (console.LocalPlayer.ToggleGodeMode())
        {
            console.Print("\n<i>* God mode on</i>");
        }
        else
        {
            console.Print("\n<i>* God mode off</i>");
        }
    }
}
