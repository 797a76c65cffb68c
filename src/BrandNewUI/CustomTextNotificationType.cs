/*
 * Byte-sized serializable notification kind whose only member is MapUpdated, value 0.
 */
using System;

namespace BrandNewUI
{
	[Serializable]
	public enum CustomTextNotificationType : byte
	{
		MapUpdated
	}
}
