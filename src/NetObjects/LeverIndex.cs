/*
 * Lever numbers from First (1) to Third (3), so zero has no name.
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum LeverIndex
	{
		First = 1,
		Second,
		Third
	}
}
