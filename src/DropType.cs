/// <summary>
/// Three drop kinds, Item, Droppable and BoneKnife, with values 0 to 2.
/// </summary>
public enum DropType
{
	Item,
	Droppable,
	BoneKnife
}
