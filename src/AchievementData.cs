/*
 * ScriptableObject asset holding the achievement list, reached through a static Instance that is
 * null until something assigns it; lookups return the live list itself or a filter of it by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "AchievementData", menuName = "Data/Achievement data")]
public class AchievementData : ScriptableObject
{
	private static AchievementData _instance;

	private const string SYSTEM_PATH = "Assets/Data/AchievementData.asset";

	[SerializeField]
	private List<Achievement> achievements;

	public static AchievementData Instance
	{
		get
		{
			return _instance;
		}
		set
		{
			_instance = value;
		}
	}

	/// <summary>
	/// Deferred query: the filter runs on each enumeration, over the list as it is at that moment.
	/// </summary>
	public IEnumerable<Achievement> GetAchievementsByType(AchievementType type)
	{
		return achievements.Where((Achievement a) => a.Type == type);
	}

	public List<Achievement> GetAchievements()
	{
		return achievements;
	}
}
