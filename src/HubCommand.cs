/// <summary>
/// Supports only the "MaxDays" subcommand: it parses param[2] as an int and passes it to the hub
/// counter's DebugChangeMaxDays. A positive return is reported as the new maximum, and zero or less
/// as a lack of authority; a non-numeric value makes int.Parse throw.
/// </summary>
internal class HubCommand : ConsoleCommand
{
    public override string Description => "hub <MaxDays> <value> - change <value>";

    public HubCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        HubDayCounter hubCounter = console.Locator.DayNightControl.HubCounter;
        string text = param[1];
        if (!(text == "MaxDays"))
        {
            console.Print("Hub: Incorrect command");
            return;
        }
        int num = hubCounter.DebugChangeMaxDays(int.Parse(param[2]));
        if (num > 0)
        {
            console.Print("Hub: MaxDays set to " + num);
        }
        else
        {
            console.Print("Hub: no authority to set MaxDays");
        }
    }
}
