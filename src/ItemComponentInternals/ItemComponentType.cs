/*
 * Serializable item component kinds Activatable, Explosive and Flashlight, numbered 0 to 2.
 */
using System;

namespace ItemComponentInternals
{
	[Serializable]
	public enum ItemComponentType
	{
		Activatable,
		Explosive,
		Flashlight
	}
}
