/*
 * Serializable weapon run variants, from Default (0) through Rifle (5).
 */
using System;

[Serializable]
public enum WeaponRun
{
	Default,
	Torch,
	Weapon,
	Spear,
	Bow,
	Rifle
}
