/// <summary>
/// Thirteen byte-backed movement blockers, values 0 to 12; their values differ from AttackBlocker's
/// (Build is 2 here, 3 there), so casting between them mismatches.
/// </summary>
public enum MoveBlocker : byte
{
	Attack,
	Stun,
	Build,
	InBuilding,
	Ending,
	NearDeath,
	Death,
	MedicalBed,
	Transit,
	Tinkering,
	InventoryMode,
	Aiming,
	Turret
}
