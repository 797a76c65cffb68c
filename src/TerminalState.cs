/// <summary>
/// Byte-sized terminal states; Broken is 0, so a default value is Broken rather than Default.
/// </summary>
public enum TerminalState : byte
{
	Broken,
	Error,
	NonActive,
	Active,
	Default
}
