/// <summary>
/// Projectile hit scope, SingleTarget by default or AreaOfEffect.
/// </summary>
public enum ProjectileHitType
{
	SingleTarget,
	AreaOfEffect
}
