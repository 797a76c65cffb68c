using System;

namespace KeyValueStorage
{
	/// <summary>
	/// Backed by a byte, with versions listed in ascending order, so later formats have larger
	/// values. Unknown is 0.
	/// </summary>
	[Serializable]
	public enum FormatVersion : byte
	{
		Unknown,
		v0_10,
		v0_10_156,
		v0_10_158,
		v0_10_159,
		v0_10_165,
		v0_10_171,
		v0_10_173,
		v0_10_188,
		v0_11_1b,
		v0_11_4,
		v0_11_10,
		v0_12,
		v0_12_10
	}
}
