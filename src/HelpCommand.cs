/// <summary>
/// Builds one string with a bold header and one line per registered command, using each command's
/// Description in console.Commands order, and prints it in a single call.
/// </summary>
internal class HelpCommand : ConsoleCommand
{
    public override string Description => "help - display this text";

    public HelpCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        string text = "<b> * Commands:</b>";
        foreach (ConsoleCommand command in console.Commands)
        {
            text = text + "\n* " + command.Description;
        }
        console.Print(text);
    }
}
