/*
 * Strong attack outcome: Failure (0), or success by melee or by throw.
 */
using System;

[Serializable]
public enum StrongAttackResult
{
	Failure,
	SuccessMelee,
	SuccessThrow
}
