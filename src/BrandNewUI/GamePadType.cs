/*
 * Serializable gamepad kind where None (0) is the default value.
 */
using System;

namespace BrandNewUI
{
	[Serializable]
	public enum GamePadType
	{
		None,
		Xbox,
		PS4
	}
}
