/*
 * Byte-sized building user actions: Add, Remove or RemoveAll.
 */
using System;

namespace Transport
{
	[Serializable]
	public enum BuildingUserAction : byte
	{
		Add,
		Remove,
		RemoveAll
	}
}
