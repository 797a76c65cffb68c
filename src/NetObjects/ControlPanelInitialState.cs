/*
 * Serializable control panel start state: PowerOn (0, the default) or PowerOff.
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum ControlPanelInitialState
	{
		PowerOn,
		PowerOff
	}
}
