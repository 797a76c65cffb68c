/// <summary>
/// Six craft categories, from Weapon at zero through Pet at five.
/// </summary>
public enum CraftType
{
	Weapon,
	Armor,
	Trap,
	Tool,
	Heal,
	Pet
}
