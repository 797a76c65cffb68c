/// <summary>
/// Terminal contract with popup text and a command that sets its state.
/// </summary>
public interface ITerminal
{
	string Popup { get; }

	void SendSetStateCmd(TerminalState state);
}
