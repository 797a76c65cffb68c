/*
 * Byte-sized player building action: Open (0) or Close (1).
 */
using System;

namespace Transport
{
	[Serializable]
	public enum PlayerBuildingAction : byte
	{
		Open,
		Close
	}
}
