/// <summary>
/// Byte-backed resource kinds, from Wood at zero through DarkCrystal at ten.
/// </summary>
public enum ResourceType : byte
{
	Wood,
	Stone,
	Iron,
	Steel,
	Bone,
	Tendon,
	Leather,
	SkinFlap,
	Fat,
	Crystal,
	DarkCrystal
}
