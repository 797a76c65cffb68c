/*
 * Byte-sized visual effects, from Stun (0) through WendigoAppearing (8).
 */
using System;

[Serializable]
public enum VisualEffectType : byte
{
	Stun,
	Crit,
	Punch,
	PhantomEffect,
	TeleporterEffect,
	MissileExplosion,
	BulletHit,
	DynamiteExplosion,
	WendigoAppearing
}
