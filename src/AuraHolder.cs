/*
 * Holds a networked list of aura effects and, on the side with authority, keeps one pooled
 * EffectAura object for each effect id in that list. AuraHolderData writes and reads the list.
 * AuraHolder seeds the list from the inspector-set base auras and registers command handlers that
 * pass remote requests to the Auth methods. Each Auth change edits the list, marks the data dirty
 * and then calls AuthUpdateLocalAuras, which brings the pooled objects back in line with the list
 * by id. Losing authority returns every pooled object.
 */
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;

public class AuraHolderData : NetData
{
    public override NetDataType DataType => NetDataType.AuraHolder;

    public List<AuraEffect> AuraEffects = new List<AuraEffect>();

    public override void Serialize(NetworkWriter writer)
    {
        SerializeList(writer, AuraEffects, (w, i) => i.Serialize(w));
    }

    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        // Reads back exactly what Serialize wrote, so the two must stay in the same element
        // format.
        AuraEffects = DeserializeList<AuraEffect>(reader, r =>
        {
            var effect = new AuraEffect();
            effect.Deserialize(r);
            return effect;
        }).ToList();
    }
}

public class AuraHolder : NetBehaviour<AuraHolderData>
{
    /// <summary>
    /// Live aura objects owned by this holder, matched to list entries only by EffectId.
    /// </summary>
    private List<EffectAura> m_Auras = new List<EffectAura>();

    [SerializeField] private AuraEffect[] m_BaseAuras;

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        // Runs when the initial data is created, so the base auras become the starting synced
        // list.
        Data.AuraEffects.AddRange(m_BaseAuras);
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterCommandHandler<AddAuraCmd>(cmd => AuthAddAura(cmd.Aura));
        Identity.RegisterCommandHandler<RemoveAuraCmd>(cmd => AuthRemoveAura(cmd.Id));
        Identity.RegisterCommandHandler<ClearAurasCmd>(_ => AuthClearAuras());
    }

    public override string DebugInfo =>
        base.DebugInfo + $"\nAuras:\n{string.Join(string.Empty, Data.AuraEffects.Select(e => $" {e.id} {e.range} {e.target}\n").ToArray())}";

    public override void OnAuthority(bool hasAuthority)
    {
        base.OnAuthority(hasAuthority);
        if (hasAuthority)
        {
            AuthUpdateLocalAuras();
        }
        else
        {
            // Iterates over a copy because RemoveAuraGameobject removes from m_Auras during the
            // loop.
            foreach (var aura in m_Auras.ToList())
                RemoveAuraGameobject(aura);
        }
    }

    public void AuthResetAuras()
    {
        AuthClearAuras();
        foreach (var aura in m_BaseAuras)
        {
            AuthAddAura(aura);
        }
    }

    //===============================================
    // Server methods
    //===============================================

    public void AuthAddAura(string effectId, float range, AuraTarget target)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't add aura without authority!");
            return;
        }
        AuthAddAura(new AuraEffect { id = effectId, range = range, target = target });
    }

    private void AuthAddAura(AuraEffect aura)
    {
        // A repeated id is ignored, so the list is not marked dirty and no object is created.
        if (Data.AuraEffects.Any(a => a.id == aura.id))
        {
            return;
        }
        Data.AuraEffects.Add(aura);
        SetDirty(null);
        AuthUpdateLocalAuras();
    }

    private void AuthRemoveAura(string effectId)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't remove aura without authority!");
            return;
        }
        var aura = Data.AuraEffects.FirstOrDefault(a => a.id == effectId);
        // An unknown id is a silent no-op.
        if (aura == null)
        {
            return;
        }
        Data.AuraEffects.Remove(aura);
        SetDirty(null);
        AuthUpdateLocalAuras();
    }

    public virtual void AuthClearAuras()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't remove aura without authority!");
            return;
        }
        Data.AuraEffects.Clear();
        SetDirty(null);
        AuthUpdateLocalAuras();
    }

    protected void AuthUpdateLocalAuras()
    {
        // The first pass creates an object for each listed effect that has none. The second pass
        // drops objects whose id has left the list. For example, with list {a, b} and objects {b,
        // c}, a is created and c is removed.
        foreach (var effect in Data.AuraEffects)
        {
            if (m_Auras.FirstOrDefault(a => a.EffectId == effect.id) == null)
            {
                var aura = Pool.Pop<EffectAura>("Aura");
                aura.Init(effect.id, effect.target, effect.range);
                // Parents the aura to this holder and puts it at the holder's own position and
                // rotation, so it follows the holder.
                aura.transform.SetParent(transform, true);
                aura.transform.position = transform.position;
                aura.transform.rotation = transform.rotation;
                m_Auras.Add(aura);
            }
        }
        foreach (var aura in m_Auras.ToList())
        {
            if (Data.AuraEffects.FirstOrDefault(e => e.id == aura.EffectId) == null)
            {
                RemoveAuraGameobject(aura);
            }
        }
    }

    private void RemoveAuraGameobject(EffectAura aura)
    {
        // Finishes the aura before it goes back to the pool, then stops tracking it.
        aura.Finish();
        Pool.Push(aura);
        m_Auras.Remove(aura);
    }

    public void CmdAddAura(string effectId, float range, AuraTarget target)
    {
        // Only sends a request. The handler registered in OnInit makes the change on the receiving
        // side.
        SendCommand(new AddAuraCmd { Aura = new AuraEffect { id = effectId, range = range, target = target } });
    }

    public void CmdRemoveAura(string effectId)
    {
        SendCommand(new RemoveAuraCmd { Id = effectId });
    }

    public void CmdClearAuras()
    {
        SendCommand(new ClearAurasCmd());
    }
}
