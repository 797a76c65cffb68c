/*
 * Serializable stat bar kinds for health, stamina and campfire, numbered 0 to 2.
 */
using System;

[Serializable]
public enum StatBarType
{
	HealthBar,
	StaminaBar,
	CampfireBar
}
