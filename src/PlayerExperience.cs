/*
 * Keeps one experience record per skill-tree branch for the player and mirrors it into networked
 * data. Initialize builds the records, subscribes to their changes and to the skill-learning stat,
 * then restores values already held in Data. On the authority, each change is copied into the
 * matching ExperienceData and the object is marked dirty. On other peers, PostDeserialize pushes
 * received data back into the records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;

/// <summary>
/// Данные опыта игрока
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Player))]
public class PlayerExperience : NetBehaviour<PlayerExperienceData>, IEnumerable<Experience>
{
  private Player m_Player;
  /// <summary>
  /// Empty until Initialize fills it, so before that Get returns null for every type.
  /// </summary>
  private List<Experience> m_Experiences = new List<Experience>();

  private bool m_Initialized = false;

  /// <summary>
  /// Игрок, опыта которого относится
  /// </summary>
  public Player Player
  {
    get { return m_Player ?? (m_Player = GetComponent<Player>()); }
  }

  /// <summary>
  /// Иницализирует данные по опыту
  /// </summary>
  /// <param name="skillLearning"></param>
  public void Initialize(Stat skillLearning)
  {
    m_Experiences = new List<Experience>();

    SkillTree[] trees = Player.Skills.SkillStorage.trees;

    for(int i = 0; i < trees.Length; i++)
    {
      SkillBranch[] branches = trees[i].branches;
      for(int j = 0; j < branches.Length; j++)
      {
        // The stat value is read as a percentage, so a value of 25 gives a bonus of 0.25.
        Experience exp = new Experience(branches[j].type, branches[j].levels, skillLearning.value*0.01f);
        exp.OnChange += OnExperienceChanged;
        m_Experiences.Add(exp);
      }
    }

    skillLearning.OnChange += OnSkillLearningChnaged;

    m_Initialized = true;

    // Must run after the list is built, because UpdateExperiences only restores entries whose type
    // Get can find.
    UpdateExperiences();
  }

  /// <summary>
  /// Сбрасывает опыт
  /// </summary>
  public void AuthReset()
  {
    if (!HasAuthority) return;

    foreach(Experience experience in m_Experiences)
      experience.Clear();
    Data.Clear();
    SetDirty("Reset");
  }

  /// <summary>
  /// Выдает поинт
  /// </summary>
  /// <param name="type"></param>
  public void AuthAddPoint(ExperienceType type)
  {
    if (!HasAuthority) return;

    if(m_Initialized)
    {
            Experience experience = Get(type);
            if (experience == null) return;
            // Adds the amount reported by Next to the current value, and the change event then
            // stores the result to Data.
            experience.Value = ((float)experience.Value) + experience.Next;
    }
    else
    {
      // Before Initialize there are no Experience objects, so the point is written straight into
      // Data with level and points set to 1. Initialize later loads it through UpdateExperiences.
      ExperienceData experience = Data.GetOrAdd(type);
      experience.Level = experience.Points = 1;   
    }
  }

    /// <summary>
    /// Удаляет поинт
    /// </summary>
    /// <param name="type"></param>
    public void AuthRemovePoint(ExperienceType type)
    {
        if (!HasAuthority) return;

        Experience experience = Get(type);
        if (experience == null) return;

        experience.RemovePoint();
    }

    /// <summary>
    /// Возвращает опыт определенного типа
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public Experience Get(ExperienceType type)
  {
    // Linear search that returns null when no branch of this type exists, and callers check for
    // that.
    return m_Experiences.FirstOrDefault(e => e.Type == type);
  }

  /// <summary>
  /// Вызывается после получения новых данных
  /// </summary>
  protected override void PostDeserialize()
  {
    base.PostDeserialize();

    UpdateExperiences();
  }

  private void OnExperienceChanged(Experience e)
  {
    if (!HasAuthority) return;

    ExperienceData experience = Data.GetOrAdd(e.Type);
    // Marks dirty only when StoreToData reports a change, so unchanged values send no update.
    if(e.StoreToData(experience))
      SetDirty("Experience changed");
  }

  private void OnSkillLearningChnaged(Stat s)
  {
    foreach (Experience experience in m_Experiences)
      experience.Bonus = s.value * 0.01f;
  }

  private void UpdateExperiences()
  {
    foreach (ExperienceData e in Data)
    {
      Experience exp = Get(e.Type);
      // Data entries whose type has no branch in the skill trees are skipped and stay in Data.
      if (exp == null) continue;

      exp.RestoreFromData(e);
    }
  }

  public IEnumerator<Experience> GetEnumerator()
  {
    return m_Experiences.GetEnumerator();
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    return m_Experiences.GetEnumerator();
  }
}
