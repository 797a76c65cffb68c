/// <summary>
/// Byte-backed list of fourteen attack blockers with values 0 to 13, plain values and not flags.
/// </summary>
public enum AttackBlocker : byte
{
	Attack,
	Stun,
	Throw,
	Build,
	InBuilding,
	Ending,
	NearDeath,
	Death,
	MedicalBed,
	Transit,
	Tinkering,
	Summer,
	InventoryOperations,
	Turret
}
