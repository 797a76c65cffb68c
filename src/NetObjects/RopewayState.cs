/*
 * Serializable ropeway state where Broken is 0, the default value.
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum RopewayState
	{
		Broken,
		Active
	}
}
