/// <summary>
/// Thirteen hit kinds with WoodHit at zero; Default is not zero but the last value, twelve.
/// </summary>
public enum HitType
{
	WoodHit,
	StoneHit,
	CrystalHit,
	DarkCrystalHit,
	ThrowingStone,
	BoneArrows_missle,
	IronArrows_missle,
	SteelArrows_missle,
	RadCan,
	RevolverAmmo_missle,
	TurretBullet,
	HandStone,
	Default
}
