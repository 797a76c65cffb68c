/*
 * Byte-sized crystal resource state: Simple (0) or Dark (1).
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum CrystalResourceState : byte
	{
		Simple,
		Dark
	}
}
