/*
 * Serializable food ration kind for creatures: Deer (0) or Predator (1).
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum CreatureFoodRation
	{
		Deer,
		Predator
	}
}
