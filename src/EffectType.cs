/*
 * Eight effect kinds, from Single at zero to SingleCounted at seven, as plain values and not
 * flags.
 */
using System;

public enum EffectType
{
	Single,
	Queue,
	Stack,
	Adding,
	Recreate,
	Increment,
	RecreateAura,
	SingleCounted
}
