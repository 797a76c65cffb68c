/// <summary>
/// Signed-byte item types where None is -1 and Consumable is 0; the explicit Throwing = 2 matches
/// its implicit position, ending at Composite 15.
/// </summary>
public enum ItemType : sbyte
{
	None = -1,
	Consumable,
	Ingridient,
	Throwing = 2,
	Buildable,
	Helm,
	Armor,
	Arrow,
	Weapon,
	Boots,
	Tool,
	Backpack,
	Quest,
	Resource,
	Chargable,
	AnimalTool,
	Composite
}
