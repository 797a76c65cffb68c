/// <summary>
/// Byte-backed aura target choice, All, Creature or Player, with values 0 to 2, passed to
/// IActor.CmdAddAura.
/// </summary>
public enum AuraTarget : byte
{
	All,
	Creature,
	Player
}
