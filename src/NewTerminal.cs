/// <summary>
/// A non-generic terminal base whose data type is fixed to NewTerminalData.
/// </summary>
public abstract class NewTerminal : NewTerminal<NewTerminalData>
{
}
