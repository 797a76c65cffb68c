/*
 * Serializable version enum with Current at 1, so zero has no name.
 */
using System;

namespace Transport
{
	[Serializable]
	public enum Version
	{
		Current = 1
	}
}
