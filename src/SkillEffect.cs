/*
 * A network-serialisable effect that raises one actor stat by a bonus, either for the effect's
 * whole lifetime or only while the owning player moves. Values come from a parameter dictionary or
 * a network reader, and Serialize writes fields in the order the reader constructor reads them.
 * Init resolves the stat and, when an effect id is set, a skill whose key contains that id.
 * PerformStart, PerformUpdate and Done then apply and remove the bonus.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NetObjects;
using UnityEngine;
using Transport;

public class SkillEffect : EffectBehaviour
{
    private readonly StatType m_Type;
    private readonly float m_Bonus;
    private readonly bool m_ForMove;
    private readonly string m_EffectId;

    private Skill m_Skill;
    private Stat m_Stat;
    private Player m_Player;
    /// <summary>
    /// The amount currently added to the stat, so that Done subtracts exactly that amount.
    /// </summary>
    private float m_NewPure;

    private static DebugLogLimiter<StatType> m_NullSkillEffectLimiter = new DebugLogLimiter<StatType>();

    private bool m_Activated = false;

    public float Level
    {
        get
        {
            // Inverts the bonus: a stat of 13 with default 10 and bonus 1.5 gives level 2. A zero
            // bonus makes the float division yield infinity or NaN.
            return (m_Stat.value - m_Stat.DefaultValue)/m_Bonus;
        }
    }

    public SkillEffect(Dictionary<string, string> param, float duration) : base(param, duration)
    {
        // The stat key is required and must name a StatType; the other keys are optional and keep
        // their defaults.
        m_Type = (StatType) Enum.Parse(typeof(StatType), param["stat"]);
        if (param.ContainsKey("bonus"))
            m_Bonus = float.Parse(param["bonus"], CultureInfo.InvariantCulture);

        if (param.ContainsKey("forMove"))
            m_ForMove = bool.Parse(param["forMove"]);
        if (param.ContainsKey("effect"))
            m_EffectId = param["effect"];
    }

    public SkillEffect(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) : base(reader, formatVersion)
    {
        m_Type = (StatType) reader.ReadByte();
        m_Bonus = reader.ReadSingle();
        m_ForMove = reader.ReadBoolean();
        m_EffectId = reader.ReadString();
        m_Activated = reader.ReadBoolean();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write((byte) m_Type);
        writer.Write(m_Bonus);
        writer.Write(m_ForMove);
        writer.Write(m_EffectId);
        writer.Write(m_Activated);
    }

    public override void Init(IActor actor)
    {
        base.Init(actor);

        if (actor == null || actor.gameObject == null)
        {
            Debug.LogError("Trying to initialize 'SkillEffect' with actor == null");
            return;
        }

        m_Stat = m_Actor.GetStat(m_Type);
        m_Player = m_Actor as Player;
        if (!String.IsNullOrEmpty(m_EffectId))
        {
            foreach (var skillRank in m_Player.Skills)
            {
                // This is a substring match; when several skill keys contain the id, the last one
                // found is kept.
                if (skillRank.Key.Contains(m_EffectId))
                {
                    m_Skill = m_Player.Skills.SkillStorage.FindSkill(skillRank.Key);
                }
            }
        }
        else
        {
            m_NullSkillEffectLimiter.LogWarning(m_Type, "'m_EffectId' is null or empty on 'SkillEffect' with type " + m_Type);
        }
    }

    protected override bool DoTryMerge(EffectBehaviour other)
    {
        var o = other as SkillEffect;
        var result = m_Type == o.m_Type
                     && m_Bonus == o.m_Bonus
                     && m_ForMove == o.m_ForMove
                     && m_EffectId == o.m_EffectId;
        // Merging needs every configuration field to match, and the other instance's moving state
        // then carries over.
        if (result)
            m_Activated = o.m_Activated;
        return result;
    }

    protected override void PerformStart()
    {
        if (m_Stat == null)
        {
            Done();
            return;
        }

        // Fixed bonuses are applied once here, while movement bonuses wait for PerformUpdate.
        if (!m_ForMove)
        {
            m_Stat.value += m_Bonus;
            m_NewPure += m_Bonus;
        }
    }

    protected override bool PerformUpdate(float deltaTime)
    {
        if (m_Player == null) return false;
        if (!m_ForMove) return false;

        bool result = false;

        // Recomputed from the current skill level on every update: bonus 0.5 at level 3 gives 1.5,
        // added when movement starts and removed when it stops. Returns true only on those two
        // transitions.
        m_NewPure = m_Bonus*m_Player.Skills.SkillLevel(m_Skill);

        if (m_Player.Control.IsMoving && !m_Activated)
        {
            m_Activated = true;
            m_Stat.value += m_NewPure;
            result = true;
        }

        if (!m_Player.Control.IsMoving && m_Activated)
        {
            m_Activated = false;
            m_Stat.value -= m_NewPure;
            result = true;
        }

        return result;
    }

    public override void Done()
    {
        base.Done();

        if (m_Stat == null) return;

        // An inactive movement bonus has nothing on the stat to remove.
        if (m_ForMove && !m_Activated)
        {
            return;
        }

        m_Stat.value -= m_NewPure;
    }
}
