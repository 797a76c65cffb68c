/*
 * Byte-sized command result: OK (0) or Fail (1).
 */
using System;

namespace Transport
{
	[Serializable]
	public enum CmdResult : byte
	{
		OK,
		Fail
	}
}
