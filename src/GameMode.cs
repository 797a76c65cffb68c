/// <summary>
/// Byte-backed game mode, where Norm is zero and the default, and EZ is one.
/// </summary>
public enum GameMode : byte
{
	Norm,
	EZ
}
