/// <summary>
/// Byte-backed with values 0 to 21. Appending new members keeps existing numbers stable.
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
	Anomaly,
	PowerLine,
	RadioTower,
	PointOfInterest,
	Exit,
	CustomMark,
	CompletedQuest,
	HuntingCreature,
	DomesticatedCreature,
	Creature,
	MainQuestTask,
	SideQuestTask
}
