/*
 * Holds back another effect on the same actor while this behaviour runs. In finish mode, an update
 * that finds the target asks the actor to finish it. Otherwise every update switches the target
 * off whenever it is active. Done switches it back on, in the non-finishing mode only.
 */
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;

public class BlockEffect : EffectBehaviour
{
    public Effect TargetEffect
    {
        // An exact id match wins. The base-id fallback lets a bare id find a numbered variant, so
        // "Rage" finds "Rage2", whose base id is "Rage".
        get { return m_Actor.Effects.FirstOrDefault(e => e.Id == m_EffectId) ??
                m_Actor.Effects.FirstOrDefault(e => e.BaseId == m_EffectId); }
    }
    readonly string m_EffectId;
    readonly bool m_Finish;

    public BlockEffect(Dictionary<string, string> param, float duration) : base(param, duration)
    {
        m_EffectId = param["effect"];
        if (param.ContainsKey("finish"))
            m_Finish = bool.Parse(param["finish"]);
    }

    public BlockEffect(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) : base(reader, formatVersion)
    {
        m_EffectId = reader.ReadString();
        m_Finish = reader.ReadBoolean();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(m_EffectId);
        writer.Write(m_Finish);
    }

    protected override void PerformStart()
    {
    }

    protected override bool PerformUpdate(float deltaTime)
    {
        if (TargetEffect != null)
        {
            if (m_Finish)
            {
                m_Actor.CmdFinishEffect(m_EffectId);
                // Marks this behaviour inactive once the finish has been requested.
                Active = false;
            }
            else if (TargetEffect.Active)
            {
                // Checked on every update, so the target is turned off again if something else
                // reactivates it.
                m_Actor.CmdActivateEffect(m_EffectId, false);
            }
        }
        
        return false;
    }

    protected override bool DoTryMerge(EffectBehaviour other)
    {
        var behaviour = other as BlockEffect;
        return m_EffectId == behaviour.m_EffectId && m_Finish == behaviour.m_Finish;
    }

    public override void Done()
    {
        base.Done();
        if (!m_Finish && TargetEffect != null)
        {
            m_Actor.CmdActivateEffect(m_EffectId, true);
        }
    }
}
