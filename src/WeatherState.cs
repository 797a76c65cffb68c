/*
 * Byte-sized weather: Clear (0, the default) or Blizzard (1).
 */
using System;

[Serializable]
public enum WeatherState : byte
{
	Clear,
	Blizzard
}
