/*
 * How locker items are searched: ByID (0) or ByTag (1).
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum LockerItemSearchMethod
	{
		ByID,
		ByTag
	}
}
