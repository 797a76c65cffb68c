/// <summary>
/// Weapon slot choice for IEquipment calls, whose specificSlot parameters default to None, naming
/// neither First nor Second.
/// </summary>
public enum DoubleSlotType
{
	None,
	First,
	Second
}
