/*
 * Adds a configured effect to the actor once a condition holds, checking again on every update.
 * The conditions are: a stat's delta reaches a threshold, the stat value plus delta reaches a
 * threshold, a check effect is present, or an exclude effect is absent. Settings come from a
 * parameter dictionary, or from a network reader in the order Serialize writes them. Done can
 * finish the added effect.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Transport;

public class ConditionalEffect : EffectBehaviour
{
    readonly StatType m_Type;
    readonly string m_EffectId;
    readonly float m_Delta;
    readonly float m_Value;
    /// <summary>
    /// Not readonly because single check clears these names after their branch first fires.
    /// </summary>
    string m_EffectCheck;
    string m_EffectExclude;
    readonly bool m_SingleCheck;
    readonly bool m_RemoveOnDone;

    public ConditionalEffect(Dictionary<string, string> param, float duration) : base(param, duration)
    {
        m_EffectId = param["effect"];
        // Without a stat key, the type keeps its enum default and the stat checks read that stat.
        if (param.ContainsKey("stat"))
            m_Type = Stat.Type(param["stat"]);
        if (param.ContainsKey("delta"))
            m_Delta = float.Parse(param["delta"], CultureInfo.InvariantCulture);
        if (param.ContainsKey("value"))
            m_Value = float.Parse(param["value"], CultureInfo.InvariantCulture);
        if (param.ContainsKey("effectCheck"))
            m_EffectCheck = param["effectCheck"];
        if (param.ContainsKey("effectExclude"))
            m_EffectExclude = param["effectExclude"];
        m_SingleCheck = param.ContainsKey("singleCheck") ? bool.Parse(param["singleCheck"]) : false;
        m_RemoveOnDone = param.ContainsKey("remove") ? bool.Parse(param["remove"]) : false;
    }

    public ConditionalEffect(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) : base(reader, formatVersion)
    {
        // Must mirror the write order in Serialize exactly; the stat type travels as one byte.
        m_Type = (StatType)reader.ReadByte();
        m_EffectId = reader.ReadString();
        m_Delta = reader.ReadSingle();
        m_Value = reader.ReadSingle();
        m_EffectCheck = reader.ReadString();
        m_EffectExclude = reader.ReadString();
        m_SingleCheck = reader.ReadBoolean();
        m_RemoveOnDone = reader.ReadBoolean();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write((byte)m_Type);
        writer.Write(m_EffectId);
        writer.Write(m_Delta);
        writer.Write(m_Value);
        writer.Write(m_EffectCheck);
        writer.Write(m_EffectExclude);
        writer.Write(m_SingleCheck);
        writer.Write(m_RemoveOnDone);
    }

    protected override bool DoTryMerge(EffectBehaviour other)
    {
        var behaviour = other as ConditionalEffect;
        return m_Type == behaviour.m_Type && m_EffectId == behaviour.m_EffectId && m_Delta == behaviour.m_Delta &&
            m_Value == behaviour.m_Value && m_EffectCheck == behaviour.m_EffectCheck &&
            m_EffectExclude == behaviour.m_EffectExclude && m_SingleCheck == behaviour.m_SingleCheck &&
            m_RemoveOnDone == behaviour.m_RemoveOnDone;
    }

    protected override void PerformStart()
    {
    }

    protected override bool PerformUpdate(float deltaTime)
    {
        var currentDelta = m_Actor.GetDelta(m_Type);
        bool shouldReturn = false;
        // A zero or negative threshold disables this check. The Any test stops a second add while
        // an effect with exactly this id exists. For example, delta threshold 5 and current delta
        // 7 add the effect once, and not again while it remains.
        if (m_Delta > 0 && currentDelta >= m_Delta && !m_Actor.Effects.Any(x => x.Id == m_EffectId))
        {
            m_Actor.CmdAddEffect(m_EffectId, false);
            shouldReturn = true;
        }

        var stat = m_Actor.GetStat(m_Type);
        // Compares the projected value: stat value 40 plus delta 15 reaches a threshold of 50.
        if (stat != null && m_Value > 0 && stat.value + currentDelta >= m_Value && !m_Actor.Effects.Any(x => x.Id == m_EffectId))
        {
            m_Actor.CmdAddEffect(m_EffectId, false);
            shouldReturn = true;
        }

        // Unlike the stat checks, this branch does not test whether the effect already exists, so
        // it requests the add on each update while the check effect is present.
        if (m_EffectCheck != null && m_Actor.HasEffect(m_EffectCheck))
        {
            m_Actor.CmdAddEffect(m_EffectId, false);
            if (m_SingleCheck)
                m_EffectCheck = "";
            shouldReturn = true;
        }

        // Once single check empties the name, IsNullOrEmpty keeps this branch from firing again.
        if (!string.IsNullOrEmpty(m_EffectExclude) && !m_Actor.HasEffect(m_EffectExclude))
        {
            m_Actor.CmdAddEffect(m_EffectId, false);
            if (m_SingleCheck)
                m_EffectExclude = "";
            shouldReturn = true;
        }

        // True when any branch requested the effect during this update.
        return shouldReturn;
    }

    public override void Done()
    {
        base.Done();
        // Finishes by the configured id whether or not a condition ever fired.
        if (m_RemoveOnDone)
            m_Actor.CmdFinishEffect(m_EffectId);
    }
}
