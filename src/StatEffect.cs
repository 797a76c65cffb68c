/*
 * An effect that changes one actor stat with a one-time Value, a Bonus removed again when the
 * effect ends, and a per-second delta applied on every update. For a starving player, WarmingDelta
 * picks one entry of the delta list by how full the Warm stat is; otherwise the first entry is
 * used. The TastyFood effect scales its delta by the active Starvation effect instead. Fields come
 * from a dictionary or from the network reader, in the order Serialize writes them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;
using Object = UnityEngine.Object;


public class StatEffect : EffectBehaviour
{
    public static readonly Color defaultColor = new Color(1, 1, 1, 0.78431374f);
    // Color:   FFFFFFC8

    public readonly StatType Type;
    public readonly Color Color = defaultColor;
    public readonly float Bonus;

    /// <summary>
    /// Per-second rates; an empty list makes CurrentDelta 0.
    /// </summary>
    private readonly List<float> m_Deltas = new List<float>();
    private readonly float m_Value;
    private readonly string m_EffectId;
    private Stat m_Stat;

    public float Value
    {
        get { return m_Value; }
    }

    public float FirstXmlDelta
    {
        get { return m_Deltas.FirstOrDefault(); }
    }

    public float CurrentDelta
    {
        get {
            if (m_Deltas != null && m_Deltas.Any() && m_Actor != null)
                return WarmingDelta();

            return 0f;
        }
    }


    private Stat Stat
    {
        // The stat is looked up on first use and cached; a null result is looked up again on later
        // accesses.
        get { return m_Stat = m_Stat ?? m_Actor.GetStat(Type); }
    }

    private StatEffect StarvationEffect
    {
        get
        {
            // Resolved on every access so a Starvation effect added or ended later is seen.
            StatEffect starvationEffect = null;
            // With several Starvation effects, the first behaviour of the last one wins; the
            // result is null if that behaviour is not a StatEffect.
            foreach (var effect in m_Actor.Effects)
                if (effect.Id == "Starvation")
                    starvationEffect = effect.Behaviours[0] as StatEffect;
            return starvationEffect;
        }
    }

    public StatEffect(Dictionary<string, string> param, float duration) : base(param, duration)
    {
        Type = (StatType)Enum.Parse(typeof(StatType), param["stat"]);
        if (param.ContainsKey("color"))
            ColorUtility.TryParseHtmlString(param["color"], out Color);
        if (param.ContainsKey("value"))
            m_Value = float.Parse(param["value"], CultureInfo.InvariantCulture);
        if (param.ContainsKey("bonus"))
            Bonus = float.Parse(param["bonus"], CultureInfo.InvariantCulture);
        if (param.ContainsKey("delta"))
            m_Deltas = param["delta"].Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList();
        if (param.ContainsKey("effect"))
            m_EffectId = param["effect"];
    }

    public StatEffect(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) : base(reader, formatVersion)
    {
        Type = (StatType)reader.ReadByte();
        Color = reader.ReadColor();
        m_Value = reader.ReadSingle();
        Bonus = reader.ReadSingle();
        m_EffectId = reader.ReadString();

        m_Deltas = NetData.DeserializeList(reader, r => r.ReadSingle()).ToList();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write((byte)Type);
        writer.Write(Color);
        writer.Write(m_Value);
        writer.Write(Bonus);
        writer.Write(m_EffectId);
        NetData.SerializeList(writer, m_Deltas, (w, d) => w.Write(d));
    }

    private bool ActorIsStarvingPlayer()
    {
        return m_Actor.Effects.Any(e => e.Id == "Starvation") && m_Actor is Player;
    }

    float WarmingDelta()
    {
        if (Type == StatType.Warm && m_Actor != null && m_Actor.Dead)
            return 0;

        float firstDelta = m_Deltas.FirstOrDefault();

        // Actors that are not starving players always get the first delta.
        if (!ActorIsStarvingPlayer())
            return firstDelta;

        if (m_Deltas.Count == 0)
        {
            Debug.LogWarning("No deltas in effect");
            return firstDelta;
        }

        Stat warmStat = m_Actor.GetStat(StatType.Warm);
        if (warmStat == null)
        {
            Debug.LogWarningFormat("Can't find Warm stat on starving player {0}", m_Actor.gameObject.name);
            return firstDelta;
        }

        Stat warmMax = m_Actor.GetStat(StatType.WarmMax);
        if (warmMax == null)
        {
            Debug.LogWarningFormat("Can't find WarmMax stat on starving player {0}", m_Actor.gameObject.name);
            return firstDelta;
        }

        // Picks an entry by Warm fullness: with deltas -3,-2,-1 and Warm 50 of 100, status 0.5
        // gives floor(1.5) = 1, so -2. At full Warm, floor(3) = 3 is clamped to index 2.
        float status = warmStat.value/warmMax.value;
        int index = Mathf.Min(Mathf.FloorToInt(m_Deltas.Count*status), m_Deltas.Count - 1);
        return m_Deltas[index];
    }

    protected override void PerformStart()
    {
        // Value is added once and, unlike Bonus, is not taken back in Done.
        if (Stat == null) return;
        Stat.value += Bonus;
        Stat.value += m_Value;
    }

    protected override bool PerformUpdate(float deltaTime)
    {
        if (Stat == null) return false;

        // For TastyFood during starvation, the rate is the absolute product of both deltas over
        // 100: a Starvation delta of -2 and an own delta of 50 give 1 per second.
        float delta = m_EffectId == "TastyFood" && StarvationEffect != null ?
            Mathf.Abs(StarvationEffect.CurrentDelta * CurrentDelta/100f) :
                  CurrentDelta;

        var valueBefore = Stat.value;
        Stat.value += delta*deltaTime;

        // Reports whether the stat actually changed after the assignment.
        return Stat.value != valueBefore;
    }

    protected override bool DoTryMerge(EffectBehaviour other)
    {
        var o = other as StatEffect;
        // Merging needs identical configuration, including every delta in order; a non-StatEffect
        // never merges.
        return o != null
               && Type == o.Type
               && Color == o.Color
               && m_Value == o.m_Value
               && Bonus == o.Bonus
               && m_EffectId == o.m_EffectId
               && m_Deltas.Count == o.m_Deltas.Count
               && Enumerable.Range(0, m_Deltas.Count).All(i => m_Deltas[i] == o.m_Deltas[i]);
    }

    public override void Done()
    {
        base.Done();

        if (Stat == null) return;

        // The Warm bonus stays in place on a dead actor.
        if (Stat.type != StatType.Warm || !m_Actor.Dead)
            Stat.value -= Bonus;
    }
}
