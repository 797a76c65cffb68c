/*
 * When it starts, adds another effect by id with a percent chance. When it finishes, it can add an
 * aftereffect and end the added effect. Options come either from the parameter map, with defaults,
 * or from the network stream in the fixed order that Serialize writes.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdditionalEffect : EffectBehaviour
{
    private readonly string m_EffectId;
    private readonly int m_Chance;
    private readonly string m_Aftereffect;
    private readonly bool m_RemoveOnDone;

    public AdditionalEffect(Dictionary<string, string> param, float duration) : base(param, duration)
    {
        m_EffectId = param["effect"];
        if (param.ContainsKey("chance"))
        {
            // Chance is a whole-number percent; when the key is absent it is 100.
            m_Chance = int.Parse(param["chance"]);
        }
        else
        {
            m_Chance = 100;
        }

        if (param.ContainsKey("remove"))
        {
            m_RemoveOnDone = bool.Parse(param["remove"]);
        }
        else
        {
            m_RemoveOnDone = false;
        }

        if (param.ContainsKey("aftereffect"))
        {
            m_Aftereffect = param["aftereffect"];
        }
        else
        {
            // An empty string means "no aftereffect", which is what Done checks for.
            m_Aftereffect = "";
        }
    }

    public AdditionalEffect(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) : base(reader, formatVersion)
    {
        m_EffectId = reader.ReadString();
        m_Chance = reader.ReadInt32();
        m_Aftereffect = reader.ReadString();
        m_RemoveOnDone = reader.ReadBoolean();
    }

    public override void Serialize(Transport.NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(m_EffectId);
        writer.Write(m_Chance);
        writer.Write(m_Aftereffect);
        writer.Write(m_RemoveOnDone);
    }

    protected override bool DoTryMerge(EffectBehaviour other)
    {
        var effect = (other as AdditionalEffect);

        return m_EffectId == effect.m_EffectId &&
            m_Chance == effect.m_Chance &&
            m_Aftereffect == effect.m_Aftereffect &&
            m_RemoveOnDone == effect.m_RemoveOnDone;
    }

    protected override void PerformStart()
    {
        // Random.Range with ints returns 0 to 99. So chance 30 passes on rolls 0–29, which is 30
        // percent; 100 always passes, and 0 or less never does.
        if (Random.Range(0, 100) < m_Chance)
        {
            m_Actor.CmdAddEffect(m_EffectId, false);
        }
    }

    protected override bool PerformUpdate(float deltaTime)
    {
        return false;
    }
    
    public override void Done()
    {
        // Base Done runs first, then the follow-ups.
        base.Done();
        if (m_Aftereffect != "")
        {
            m_Actor.CmdAddEffect(m_Aftereffect, false);
        }
        if (m_RemoveOnDone)
        {
            // Finishes the effect by id even if the roll at start did not add it.
            m_Actor.CmdFinishEffect(m_EffectId);
        }
    }
}
