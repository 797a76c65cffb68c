/*
 * Byte-sized toolbar buttons: NONE (0), then Build, Map, Journal and Equip.
 */
using System;

namespace TutorialUI
{
	[Serializable]
	public enum ToolbarButtonType : byte
	{
		NONE,
		Build,
		Map,
		Journal,
		Equip
	}
}
