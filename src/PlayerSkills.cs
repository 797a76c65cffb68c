using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using UnityEngine;
using Transport;
using KeyValueStorage;

/// <summary>
/// Данные умений игрока
/// </summary>
public class PlayerSkills : NetBehaviour<PlayerSkillsData>, IEnumerable<KeyValuePair<string, int>>
{
  /// <summary>
  /// Объявляет умение
  /// </summary>
  public event Action<Skill> SkillLearned = delegate { };

  /// <summary>
  /// Словарь с умениями [ид => уровень]
  /// </summary>
  private Dictionary<string, int> m_Skills = new Dictionary<string, int>();

  private Player m_Player;

  public SkillSystem SkillStorage
  {
    get { return SkillSystem.Instance; }
  }

  public override string DebugInfo
  {
    get
    {
      string debugInfo = base.DebugInfo;
      // Lists the stored data, not the in-memory dictionary, so it shows what is synchronised.
      debugInfo += "\n" + string.Join("\n", Data.Select(sd => " "+ sd.Id + ":" + sd.Level).ToArray());

      return debugInfo;
    }
  }

  public Player Player
  {
    get { return m_Player ?? (m_Player = GetComponent<Player>()); }
  }

  public int SkillsCount
  {
    get { return m_Skills.Count; }
  }

  /// <summary>
  /// Сбрасывает все умения
  /// </summary>
  public void AuthReset()
  {
    // Not gated by HasAuthority, unlike the other Auth methods here.
    m_Skills.Clear();
    Data.Clear();
    SetDirty();
  }

  /// <summary>
  /// Вызывается после получения новых данных
  /// </summary>
  protected override void PostDeserialize()
  {
    base.PostDeserialize();

    UpdateExperiences();
  }

  /// <summary>
  /// Добавляет умение игроку и устанавливает его уровень
  /// </summary>
  /// <param name="id">Ид умения</param>
  /// <param name="level">Уровень умения</param>
  public void AuthAddSkill(string id, int level = 1)
  {
    Skill skill = SkillStorage.FindSkill(id);

    // The id is checked, not the found skill, so SkillLearned may be raised with null for an
    // unknown id.
    if (id == null)
      return;

    SetSkillLevel(id, level);

    SkillData storedSkill = Data.GetOrAdd(id);
    storedSkill.Level = level;

    SetDirty();

    SkillLearned(skill);
  }

  /// <summary>
  /// Повышает уровень умения на один
  /// </summary>
  /// <param name="s"></param>
  public void AuthUpgradeSkill(string s, ExperienceType type)
  {
    AuthUpgradeSkill(SkillStorage.FindSkill(s), type);
  }

  /// <summary>
  /// Повышает уровень умения на один
  /// </summary>
  /// <param name="s"></param>
  public void AuthUpgradeSkill(Skill s, ExperienceType type)
  {
    if (s == null) return;

    int maxLevel = s.levels;
    int currentLevel = SkillLevel(s);

    // Already at the maximum level, so no point is spent.
    if (currentLevel == maxLevel)
      return;

    // Throws if the player has no experience branch of this type, since Get returns null.
    if (Player.Experience.Get(type).Points < 1) 
        return;

    int skillLevel = currentLevel + 1;

    SetSkillLevel(s.id, skillLevel);

    Player.NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.SkillLearned, s.id));

    Player.SteamAchievements.UpdateCounter(AchievementType.SKILL, 1, AchievementUpdateType.Increase);

    // The point is spent only after the level, tutorial and achievement updates.
    Player.Experience.AuthRemovePoint(type);

    // The dictionary and Data are both updated; Data is what is sent and restored after
    // deserialize.
    Data.GetOrAdd(s.id).Level = skillLevel;
    SetDirty();

    SkillLearned(s);
  }

  /// <summary>
  /// Возвращает уровень умения
  /// </summary>
  /// <param name="s"></param>
  public int SkillLevel(Skill s)
  {
    if (s == null) return 0;
    return SkillLevel(s.id);
  }

  /// <summary>
  /// Возвращает уровень умения
  /// </summary>
  /// <param name="s"></param>
  public int SkillLevel(string s)
  {
    // Reading a level adds an entry with level 0, so SkillsCount also counts skills that were only
    // queried.
    AddSkillIfNotExists(s);
    return m_Skills[s];
  }

  /// <summary>
  /// Возвращает выучено ли умение
  /// </summary>
  /// <param name="s"></param>
  /// <returns></returns>
  public bool Learned(string s)
  {
    return SkillLevel(s) > 0;
  }

  private void UpdateExperiences()
  {
    // Rebuilds the levels from the data; skills missing from the data are dropped.
    m_Skills.Clear();
    foreach (SkillData data in Data)
      SetSkillLevel(data.Id, data.Level);
  }

  private void AddSkillIfNotExists(string s)
  {
    if (!m_Skills.ContainsKey(s))
      m_Skills.Add(s, 0);
  }

  private void SetSkillLevel(string s, int level)
  {
    AddSkillIfNotExists(s);
    m_Skills[s] = level;
  }


  public IEnumerator<KeyValuePair<string, int>> GetEnumerator()
  {
    return m_Skills.GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator()
  {
    return m_Skills.GetEnumerator();
  }
}
