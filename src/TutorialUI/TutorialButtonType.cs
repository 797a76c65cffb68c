/*
 * Byte-sized tutorial buttons: NONE (0), Shelter or Workshop.
 */
using System;

namespace TutorialUI
{
	[Serializable]
	public enum TutorialButtonType : byte
	{
		NONE,
		Shelter,
		Workshop
	}
}
