/// <summary>
/// Two movement slowing causes, Attack and Aiming.
/// </summary>
public enum MovementSlower
{
	Attack,
	Aiming
}
