/// <summary>
/// Two barrel flame zone states, NonActive (zero and default) and ReadyToBurn.
/// </summary>
public enum BarrelFlameZoneState
{
	NonActive,
	ReadyToBurn
}
