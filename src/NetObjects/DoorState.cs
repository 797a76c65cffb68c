/*
 * Serializable door state where Closed is 0, the default value.
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum DoorState
	{
		Closed,
		Opened
	}
}
