/// <summary>
/// Byte-backed with values 0 to 23. The map views compare ranges: types up to Town show on
/// unexplored tiles, and so do types from Moon on, which also hide at another height.
/// </summary>
public enum MapObjectType : byte
{
	Player,
	Shelter,
	Workshop,
	Campfire,
	Furnace,
	Sign,
	Chest,
	DeathPlace,
	MainQuest,
	SideQuest,
	Town,
	Anomaly,
	PowerLine,
	RadioTower,
	PointOfInterest,
	Exit,
	CustomMark,
	Moon,
	CompletedQuest,
	HuntingCreature,
	DomesticatedCreature,
	Creature,
	MainQuestTask,
	SideQuestTask
}
