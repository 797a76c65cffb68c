/*
 * Serializable input device kind where Keyboard (0) is the default and GamePad is 1.
 */
using System;

namespace BrandNewUI
{
	[Serializable]
	public enum InputDeviceType
	{
		Keyboard,
		GamePad
	}
}
