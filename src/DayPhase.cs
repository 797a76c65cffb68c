/// <summary>
/// Byte-backed day phases in the order Dawn, Day, Dusk, Night, with values 0 to 3.
/// </summary>
public enum DayPhase : byte
{
	Dawn,
	Day,
	Dusk,
	Night
}
