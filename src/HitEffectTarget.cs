/// <summary>
/// Byte-backed hit effect target, Self or Target, always used together with HitEffectActivation in
/// IActor.
/// </summary>
public enum HitEffectTarget : byte
{
	Self,
	Target
}
