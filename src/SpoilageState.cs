/// <summary>
/// Byte-backed spoilage stages in the order Normal, Spoiled, Rotten.
/// </summary>
public enum SpoilageState : byte
{
	Normal,
	Spoiled,
	Rotten
}
