/// <summary>
/// Byte-backed hit effect trigger, OnHit or OnReceiveHit, taken by IActor's hit effect methods.
/// </summary>
public enum HitEffectActivation : byte
{
	OnHit,
	OnReceiveHit
}
