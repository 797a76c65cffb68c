/// <summary>
/// Seven bonus kinds, from Ability at zero to WhenGetHit at six.
/// </summary>
public enum BonusType
{
	Ability,
	Building,
	Effect,
	CreatureAura,
	PlayerAura,
	WhenMakeHit,
	WhenGetHit
}
