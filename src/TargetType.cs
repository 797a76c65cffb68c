/*
 * Target relations: Neutral (0), Friend, EasyEnemy, HardEnemy or Ally.
 */
using System;

[Serializable]
public enum TargetType
{
	Neutral,
	Friend,
	EasyEnemy,
	HardEnemy,
	Ally
}
