/*
 * Console command that looks up a NewTerminal by the numeric UID in the first argument and passes
 * the second argument, unchanged, to it as the new state.
 */
using NetObjects;

using KeyValueStorage;

public class ChangeNewTerminalStateCommand : ConsoleCommand
{
	public ChangeNewTerminalStateCommand(IConsole console) : base(console)
	{
	}

	public override string Description
	{
		get { return "newterminalstate <terminalUID> <terminalState> - changes terminal state"; }
	}

	public override void Perform(string[] param)
	{
		UID terminalUID = (UID)uint.Parse(param[1]);

		NewTerminal terminal = console.Locator.ObjectCreator.Get<NewTerminal>(terminalUID);

		if (terminal != null && !string.IsNullOrEmpty(param[2]))
		{
			terminal.CmdSetState(param[2]);
		}
	}
}
