/*
 * Byte-sized delete result OK, NoAuthority or NoObject, numbered 0 to 2.
 */
using System;

namespace Transport
{
	[Serializable]
	public enum ObjectDeleteResult : byte
	{
		OK,
		NoAuthority,
		NoObject
	}
}
