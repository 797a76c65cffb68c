/*
 * Flags for water rendering: Simple is 0, while Reflective (1) and Refractive (2) combine as 3.
 */
using System;

namespace LPWAsset
{
	[Serializable]
	[Flags]
	public enum WaterMode
	{
		Simple = 0,
		Reflective = 1,
		Refractive = 2
	}
}
