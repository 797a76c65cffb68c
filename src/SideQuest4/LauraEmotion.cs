/*
 * Byte-sized emotion states, from Sadness (0) through NoEmotion (4).
 */
using System;

namespace SideQuest4
{
	[Serializable]
	public enum LauraEmotion : byte
	{
		Sadness,
		Happiness,
		Pleasure,
		Concern,
		NoEmotion
	}
}
