/*
 * Console command that looks up a Terminal by numeric UID and sends it the TerminalState named by
 * the second argument.
 */
using NetObjects;
using Transport;
using KeyValueStorage;


public class ChangeTerminalStateCommand : ConsoleCommand
{
	public ChangeTerminalStateCommand(IConsole console) : base(console)
	{
	}

	public override string Description
	{
		get { return "oldterminalstate <terminalUID> <terminalState> - changes terminal state"; }
	}

	public override void Perform(string[] param)
	{
		var weatherController = UnityEngine.Object.FindObjectOfType<WeatherController>();
		UID terminalUID = (UID)uint.Parse(param[1]);
		// Unparsable names fall back to Default, which the check below treats as "no change", so
		// Default itself can never be sent.
		TerminalState terminalState = EnumExtensions.TryParseEnum(param[2], TerminalState.Default);

		Terminal terminal = console.Locator.ObjectCreator.Get<Terminal>(terminalUID);

		if (terminal != null && terminalState != TerminalState.Default)
		{
			terminal.SendSetStateCmd(terminalState);
		}
	}
}
