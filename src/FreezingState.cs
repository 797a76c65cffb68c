/// <summary>
/// Byte-backed freezing levels in the order Warm, Cooled, Frozen.
/// </summary>
public enum FreezingState : byte
{
	Warm,
	Cooled,
	Frozen
}
