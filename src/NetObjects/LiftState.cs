/*
 * Serializable lift state: Inactive (0) or Active (1).
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum LiftState
	{
		Inactive,
		Active
	}
}
