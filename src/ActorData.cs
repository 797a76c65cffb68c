/*
 * Holds an actor's networked state: active effects, four lists of hit effects, stun timers and
 * several item and light flags, and writes and reads them as one stream. Init must run first,
 * because DeserializeEffect creates effects through the actor's locator and InitEffects hands both
 * objects to each effect. Before InitEffects, effects are only stored; after it, each added or
 * deserialized effect is initialized at once. Serialize and Deserialize must keep the same field
 * order, since nothing in the stream marks where one field ends.
 */
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;

[System.Serializable]
public class HitEffect
{
    /// <summary>
    /// Written before chance, so Deserialize must read it first.
    /// </summary>
    public string id;
    /// <summary>
    /// Range only limits the inspector slider to 0..100; a byte read from the network can still
    /// hold up to 255.
    /// </summary>
    [Range(0, 100)] public byte chance;

    public void Serialize(Transport.NetworkWriter writer)
    {
        writer.Write(id);
        writer.Write(chance);
    }

    public void Deserialize(Transport.NetworkReader reader)
    {
        id = reader.ReadString();
        chance = reader.ReadByte();
    }
}

public class ActorData : ObjectModelData
{
    /// <summary>
    /// Set once by InitEffects; from then on AddEffect and DeserializeEffect initialize new effects
    /// themselves.
    /// </summary>
    private bool m_InitEffects = false;
    private List<Effect> m_Effects = new List<Effect>();
    protected IActor m_Actor;
    protected GameServiceLocator m_Locator;
    
    override public NetDataType DataType { get { return NetDataType.Actor; } }

    public List<Effect> Effects { get { return m_Effects; } }
    
    public List<HitEffect> OwnMakeHitEffectsForTarget = new List<HitEffect>();
	public List<HitEffect> OwnMakeHitEffectsForSelf = new List<HitEffect>();
	public List<HitEffect> OwnGetHitEffectsForTarget = new List<HitEffect>();
	public List<HitEffect> OwnGetHitEffectsForSelf = new List<HitEffect>();

    public float StunTimeout = -1.0f;
    public float StunDuration = -1.0f;

    public bool FlashLightOn = false;
    public bool CaveDiamondOn = false;
    public bool ShinyShardOn = false;
    public bool HeaterOn = false;
    public string HeaterLightId;

    public void Init(IActor actor, GameServiceLocator locator)
    {
        m_Actor = actor;
        m_Locator = locator;
    }

    public void InitEffects()
    {
        // A second call returns at once, so no effect is initialized twice.
        if (m_InitEffects)
            return;

        m_InitEffects = true;

        foreach (Effect e in m_Effects)
            e.Init(m_Actor, m_Locator);
    }

    public bool HasEffect(string id)
    {
        // Also matches on BaseId, so asking for a base id finds any effect built from that base.
        return m_Effects.Any(e => e.Id == id || e.BaseId == id);
    }

    public void AddEffect(Effect effect)
    {
        m_Effects.Add(effect);
        // Effects added before InitEffects are initialized later, when InitEffects walks the list.
        if (m_InitEffects)
            effect.Init(m_Actor, m_Locator);
    }

    public bool RemoveEffect(Effect effect)
    {
        // Returns false when the effect is not in the list.
        return m_Effects.Remove(effect);
    }

    private void SerializeEffect(Transport.NetworkWriter writer, Effect effect)
    {
		// The id goes ahead of the body so the reader can create the right effect before reading
		// its data.
		writer.Write(effect.Id);
        effect.Serialize(writer);
    }

    private Effect DeserializeEffect(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        string eId = reader.ReadString();
        // Goes through m_Actor.Locator rather than m_Locator, so Init must have set an actor
        // before any Deserialize.
        Effect effect = m_Actor.Locator.EffectStorage.CreateEffect(eId);
        effect.Deserialize(reader, formatVersion);
        if (m_InitEffects)
            effect.Init(m_Actor, m_Locator);
        return effect;
    }
    
    override public void Serialize(Transport.NetworkWriter writer)
    {
        // Base fields come first; Deserialize reads them first in the same way.
        base.Serialize(writer);
        NetData.SerializeList(writer, m_Effects, SerializeEffect);
        // Target lists come before self lists, Make before Get, which differs from the declaration
        // order; Deserialize follows this order.
        NetData.SerializeList(writer, OwnMakeHitEffectsForTarget, (Transport.NetworkWriter w, HitEffect i) => { i.Serialize(w); });
        NetData.SerializeList(writer, OwnGetHitEffectsForTarget, (Transport.NetworkWriter w, HitEffect i) => { i.Serialize(w); });
        NetData.SerializeList(writer, OwnMakeHitEffectsForSelf, (Transport.NetworkWriter w, HitEffect i) => { i.Serialize(w); });
        NetData.SerializeList(writer, OwnGetHitEffectsForSelf, (Transport.NetworkWriter w, HitEffect i) => { i.Serialize(w); });
        writer.Write(StunTimeout);
        writer.Write(StunDuration);
        writer.Write(FlashLightOn);
        writer.Write(CaveDiamondOn);
        writer.Write(ShinyShardOn);
        writer.Write(HeaterOn);
        writer.Write(HeaterLightId);
    }
	
	override public void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        // Replaces the whole list, so effects held before the read are dropped without
        // RemoveEffect.
        m_Effects = NetData.DeserializeList<Effect>(reader, (Transport.NetworkReader r) => { return DeserializeEffect(r, formatVersion); }).ToList();
        
        OwnMakeHitEffectsForTarget = NetData.DeserializeList<HitEffect>(reader, (Transport.NetworkReader r) => { HitEffect _HitEffect = new HitEffect(); _HitEffect.Deserialize(r); return _HitEffect; }).ToList();
        OwnGetHitEffectsForTarget = NetData.DeserializeList<HitEffect>(reader, (Transport.NetworkReader r) => { HitEffect _HitEffect = new HitEffect(); _HitEffect.Deserialize(r); return _HitEffect; }).ToList();
        OwnMakeHitEffectsForSelf = NetData.DeserializeList<HitEffect>(reader, (Transport.NetworkReader r) => { HitEffect _HitEffect = new HitEffect(); _HitEffect.Deserialize(r); return _HitEffect; }).ToList();
        OwnGetHitEffectsForSelf = NetData.DeserializeList<HitEffect>(reader, (Transport.NetworkReader r) => { HitEffect _HitEffect = new HitEffect(); _HitEffect.Deserialize(r); return _HitEffect; }).ToList();
        // Read after the four hit lists, matching the order Serialize writes them.
        StunTimeout = reader.ReadSingle();
        StunDuration = reader.ReadSingle();
        FlashLightOn = reader.ReadBoolean();
        CaveDiamondOn = reader.ReadBoolean();
        ShinyShardOn = reader.ReadBoolean();
        HeaterOn = reader.ReadBoolean();
        HeaterLightId = reader.ReadString();
    }
}
