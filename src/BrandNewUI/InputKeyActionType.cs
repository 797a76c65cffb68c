/*
 * Serializable key action phases Down, Hold and Up, numbered 0 to 2.
 */
using System;

namespace BrandNewUI
{
	[Serializable]
	public enum InputKeyActionType
	{
		Down,
		Hold,
		Up
	}
}
