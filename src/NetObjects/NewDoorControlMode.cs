/*
 * Serializable door control mode: Unlock (0) or Open (1).
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum NewDoorControlMode
	{
		Unlock,
		Open
	}
}
