/*
 * Weapon sounds where None is -1, so Fist is 0 and the default value.
 */
using System;

[Serializable]
public enum WeaponSound
{
	None = -1,
	Fist,
	Stun,
	Prick,
	Chop,
	Fang
}
