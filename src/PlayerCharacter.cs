/// <summary>
/// Byte-backed playable characters, with None at zero and eight named ones at 1 to 8.
/// </summary>
public enum PlayerCharacter : byte
{
	None,
	Anna,
	Chang,
	Cole,
	Jeffrey,
	Oliver,
	Robin,
	Vivian,
	William
}
