/*
 * Gives its actor an aura for the effect's lifetime. PerformStart registers the aura with its
 * effect id, range and target and turns on the heater light. Done removes that aura and turns the
 * light off. Settings come either from optional parameters or from the network stream.
 */
using System.Collections.Generic;
using System.Globalization;
using KeyValueStorage;
using Transport;
using UnityEngine;

public class AddAuraEffect : EffectBehaviour
{
    private readonly string m_EffectId;
    private readonly float m_Range;
    private readonly AuraTarget m_Target;
    private readonly string m_LightId;

    public AddAuraEffect(Transport.NetworkReader reader, FormatVersion formatVersion) : base(reader, formatVersion)
    {
        m_EffectId = reader.ReadString();
        m_Range = reader.ReadSingle();
        // The target is sent over the network as its int value.
        m_Target = (AuraTarget)reader.ReadInt32();
        m_LightId = reader.ReadString();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(m_EffectId);
        writer.Write(m_Range);
        writer.Write((int)m_Target);
        // The field order here must match the reader constructor.
        writer.Write(m_LightId);
    }

    public AddAuraEffect(Dictionary<string, string> param, float duration) : base(param, duration)
    {
        // Each key is optional. A missing key leaves its field at the default: a null string, zero
        // range, or the enum value 0.
        if (param.ContainsKey("effect"))
        {
            m_EffectId = param["effect"];
        }
        if (param.ContainsKey("range"))
        {
            // Parsed with the invariant culture, so "2.5" reads the same on every locale. The
            // value is then clamped to 0..25, so "40" becomes 25 and "-3" becomes 0.
            m_Range = Mathf.Clamp(float.Parse(param["range"], CultureInfo.InvariantCulture), 0f, 25f);
        }
        if (param.ContainsKey("target"))
        {
            // Parsed by enum member name.
            m_Target = (AuraTarget)System.Enum.Parse(typeof(AuraTarget), param["target"]);
        }
        if (param.ContainsKey("prefab"))
        {
            m_LightId = param["prefab"];
        }
    }

    protected override void PerformStart()
    {
        m_Actor.CmdAddAura(m_EffectId, m_Range, m_Target);
        m_Actor.AuthSetHeaterEnabled(true, m_LightId);
    }

    public override void Done()
    {
        base.Done();
        m_Actor.CmdRemoveAura(m_EffectId);
        m_Actor.AuthSetHeaterEnabled(false, null);
    }

    protected override bool PerformUpdate(float deltaTime)
    {
        return false;
    }

    protected override bool DoTryMerge(EffectBehaviour other)
    {
        var effect = (other as AddAuraEffect);

        // Merges only with another AddAuraEffect whose four settings all match; any other type
        // gives null and false.
        return effect != null &&
            m_EffectId == effect.m_EffectId &&
            m_Range == effect.m_Range &&
            m_Target == effect.m_Target &&
            m_LightId == effect.m_LightId;
    }
}
