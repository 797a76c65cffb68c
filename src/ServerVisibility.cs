/// <summary>
/// Byte-backed server visibility ordered Private, Friends, Public, with values 0 to 2.
/// </summary>
public enum ServerVisibility : byte
{
	Private,
	Friends,
	Public
}
