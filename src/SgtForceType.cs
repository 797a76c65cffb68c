/// <summary>
/// Chooses between a plain force and a force applied at a position.
/// </summary>
public enum SgtForceType
{
	AddForce,
	AddForceAtPosition
}
