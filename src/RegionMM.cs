/// <summary>
/// Byte-backed region choice: NA is zero, EU one, Asia two.
/// </summary>
public enum RegionMM : byte
{
	NA,
	EU,
	Asia
}
