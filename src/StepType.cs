/*
 * Serializable step surface types, from Snow (0) through Wood (6).
 */
using System;

[Serializable]
public enum StepType
{
	Snow,
	Concrete,
	Water,
	Metal,
	Earth,
	Ghost,
	Wood
}
