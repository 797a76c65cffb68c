/// <summary>
/// Byte-backed experience categories, with None at zero followed by six kinds.
/// </summary>
public enum ExperienceType : byte
{
	None,
	Hunt,
	Mobility,
	Attack,
	Defence,
	Economics,
	Creation
}
