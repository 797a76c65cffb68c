/// <summary>
/// Three repair kit kinds: Teleporter, RepairWeapon and RepairAll.
/// </summary>
public enum RepairKitType
{
	Teleporter,
	RepairWeapon,
	RepairAll
}
