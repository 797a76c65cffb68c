/*
 * Serializable skill data arranged as trees of branches of skills, held in a SkillSystem asset.
 * Each branch ties an ExperienceType to its level thresholds and its skills. Branches and trees
 * can be enumerated directly over their arrays. Localized names and descriptions use the id or
 * type to build their lookup keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Skill
{
	public string id;

	public BonusType bonus;

	public int levels = 4;

	public Sprite icon;

	public const string ICON_PATH = "Assets/Textures/Interface/Skills/";

	public string LocalizedName => StringExtention.T(string.Format("Skill:{0}", id));

	public string LocalizedDescription => StringExtention.T(string.Format("Skill:{0}_Desc", id));
}
[Serializable]
public class SkillBranch : IEnumerable<Skill>, IEnumerable
{
	public ExperienceType type;

	public int[] levels;

	public Skill[] skills;

	public Sprite icon;

	public IEnumerator<Skill> GetEnumerator()
	{
		return ((IEnumerable<Skill>)skills).GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return ((IEnumerable<Skill>)skills).GetEnumerator();
	}

	public string LocalizedName => StringExtention.T(string.Format("Category:{0}", type));

	public string LocalizedDescription => StringExtention.T(string.Format("Experience:{0}:Desc", type));
}
[Serializable]
public class SkillTree : IEnumerable<SkillBranch>, IEnumerable
{
	public string id;

	public SkillBranch[] branches;

	public IEnumerator<SkillBranch> GetEnumerator()
	{
		return ((IEnumerable<SkillBranch>)branches).GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return ((IEnumerable<SkillBranch>)branches).GetEnumerator();
	}
}
[CreateAssetMenu(fileName = "Skills", menuName = "Data/Skills", order = 1)]
public class SkillSystem : ScriptableObject
{
	public static SkillSystem Instance;

	public SkillTree[] trees;

	/// <summary>
	/// Searches every tree and branch in order and returns the first skill whose id matches, or
	/// null if none does; with duplicate ids, the earliest one wins.
	/// </summary>
	public Skill FindSkill(string id)
	{
		foreach (SkillTree tree in trees)
		{
			foreach (SkillBranch branch in tree)
			{
				Skill[] skills = branch.skills;
				foreach (Skill skill in skills)
				{
					if (skill.id == id)
					{
						return skill;
					}
				}
			}
		}
		return null;
	}
}
