/// <summary>
/// Byte-backed player environment, from Outside at zero through Hawaii at five.
/// </summary>
public enum PlayerEnv : byte
{
	Outside,
	Bunker,
	Hub,
	Summer,
	Space,
	Hawaii
}
