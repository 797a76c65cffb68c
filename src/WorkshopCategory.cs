/// <summary>
/// Workshop categories where All is 0, followed by Weapon through Tool.
/// </summary>
public enum WorkshopCategory
{
	All,
	Weapon,
	Armor,
	Heal,
	Trap,
	Pet,
	Tool
}
