/*
 * Serializable weapon hit kinds, from Hand (0) through Rifle (7).
 */
using System;

[Serializable]
public enum WeaponHit
{
	Hand,
	Sword,
	Spear,
	Claws,
	ClawsShield,
	Bow,
	Pistol,
	Rifle
}
