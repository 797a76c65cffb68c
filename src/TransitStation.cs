/*
 * Byte-sized transit stations numbered from Hub (0); None is byte.MaxValue (255), so the default
 * value is Hub.
 */
using System;

[Serializable]
public enum TransitStation : byte
{
	Hub,
	Harrington,
	Hydra_1,
	Bridge_1,
	Mirror_Quest,
	Bridge_2,
	Homing,
	Vapor3,
	None = byte.MaxValue
}
