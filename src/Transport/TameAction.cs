/*
 * Serializable tame actions Tame, Untame or Rename, numbered 0 to 2.
 */
using System;

namespace Transport
{
	[Serializable]
	public enum TameAction
	{
		Tame,
		Untame,
		Rename
	}
}
