/*
 * Serializable achievement entry; Name, Description and Achieved are runtime-only and left out of
 * serialization.
 */
using System;

[Serializable]
public class Achievement
{
	public string ID;

	public AchievementType Type;

	public int Count;

	[NonSerialized]
	public string Name;

	[NonSerialized]
	public string Description;

	[NonSerialized]
	public bool Achieved;
}
