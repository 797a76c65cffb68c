/*
 * Serializable weapon places: ArmRight (0), PalmLeft, PalmRight and ChestGrip (3).
 */
using System;

[Serializable]
public enum WeaponPlace
{
	ArmRight,
	PalmLeft,
	PalmRight,
	ChestGrip
}
