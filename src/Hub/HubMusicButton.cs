/*
 * Byte-sized hub music control: Previous (0) and Next (1).
 */
using System;

namespace Hub
{
	[Serializable]
	public enum HubMusicButton : byte
	{
		Previous,
		Next
	}
}
