/*
 * Byte-sized sentinel effect kinds: Shock (0) or Blob (1).
 */
using System;

namespace Transport
{
	[Serializable]
	public enum SentinelEffectType : byte
	{
		Shock,
		Blob
	}
}
