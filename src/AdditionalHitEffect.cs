/*
 * Adds an extra hit effect to the actor while this behaviour runs. Its settings come either from a
 * parameter dictionary or from a network reader. PerformStart registers the hit effect with the
 * actor, and Done withdraws it when removal on finish is enabled. Both calls build the same
 * HitEffect from id and chance.
 */
using System.Collections.Generic;
using Transport;
public class AdditionalHitEffect : EffectBehaviour
{
    readonly string m_EffectId;
    readonly byte m_Chance;
    readonly HitEffectActivation m_Activation;
    readonly HitEffectTarget m_Target;
    readonly bool m_Stack;
    readonly bool m_RemoveOnFinish;
    
    public AdditionalHitEffect(Dictionary<string, string> param, float duration) : base(param, duration)
    {
        m_EffectId = param["effect"];
        // Chance defaults to 100; byte.Parse throws for text outside 0 to 255, so "150" is
        // accepted and "300" throws.
        m_Chance = param.ContainsKey("chance") ? byte.Parse(param["chance"]) : (byte)100;
        // TryParse writes the out field even when it fails, so the reassignment is what sets the
        // OnHit default for a missing or unreadable value.
        if (!param.ContainsKey("activation") || !System.Enum.TryParse(param["activation"], out m_Activation))
            m_Activation = HitEffectActivation.OnHit;
        if (!param.ContainsKey("target") || !System.Enum.TryParse(param["target"], out m_Target))
            m_Target = HitEffectTarget.Target;
        m_RemoveOnFinish = param.ContainsKey("removeOnFinish") ? bool.Parse(param["removeOnFinish"]) : true;
    }

    public AdditionalHitEffect(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) : base(reader, formatVersion)
    {
        // Reads after the base data, in the order Serialize writes; only id and chance are on the
        // wire, so the other readonly fields keep their type defaults on this path.
        m_EffectId = reader.ReadString();
        m_Chance = reader.ReadByte();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(m_EffectId);
        writer.Write(m_Chance);
    }

    protected override bool DoTryMerge(EffectBehaviour other)
    {
        var behaviour = other as AdditionalHitEffect;
        // Target is not compared, so two instances that differ only in target still merge.
        return m_EffectId == behaviour.m_EffectId && m_Chance == behaviour.m_Chance &&
            m_RemoveOnFinish == behaviour.m_RemoveOnFinish && m_Activation == behaviour.m_Activation;
    }

    protected override void PerformStart()
    {
        m_Actor.CmdAddOrRemoveHitEffect(new HitEffect { id = m_EffectId, chance = m_Chance }, m_Activation, m_Target, true);
    }

    protected override bool PerformUpdate(float deltaTime)
    {
        return false;
    }

    public override void Done()
    {
        base.Done();
        if (m_RemoveOnFinish)
        {
            // Uses the same id, chance, activation and target as PerformStart, so the actor gets a
            // matching removal request.
            m_Actor.CmdAddOrRemoveHitEffect(new HitEffect { id = m_EffectId, chance = m_Chance }, m_Activation, m_Target, false);
        }
    }
}
