/*
 * Power control requests PowerOn, PowerOff or Toggle, numbered 0 to 2.
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum PowerControlMode
	{
		PowerOn,
		PowerOff,
		Toggle
	}
}
