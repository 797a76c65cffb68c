/*
 * Generic networked game object with health, built on the stat holder; its health, death and
 * attack state come from synced data and stats. Combat runs through command and RPC handlers
 * registered in OnInit. Hit sends a hit command, whose handler rolls crit and damage from this
 * attacker's stats, plays effects, can apply lifesteal, and sends a get-hit command carrying the
 * receiver's UID. The get-hit handler lowers health, records the attacker, marks data dirty and
 * broadcasts a get-hit RPC. With authority, health at zero leads to AuthDie, which fixes stats and
 * broadcasts the dead state; subclasses fill the virtual hooks.
 */
using KeyValueStorage;
using System;
using System.Collections;
using UnityEngine;
using Transport;
using System.Collections.Generic;
using System.Linq;

[DisallowMultipleComponent]
public class ObjectModel<T> : StatHolder<T>, IObjectModel where T : ObjectModelData, new()
{
    private Sound m_Sound;
    private Attractor m_attractor;
    private NetObjects.NetTransformBehaviour m_NetTransform;

    /// <summary>
    /// Starting with an empty handler lets OnDeadChanged be invoked without a null check.
    /// </summary>
    public event Action<bool> OnDeadChanged = a => { };

    [Obsolete]
    public Vector3 position => Position;

    [Obsolete("Owner system is outdated")]
    string IObjectModel.id => id;

    public UID uid => Identity.UID;

    public Stat Health => GetStat(StatType.Health);

    public virtual bool HitMissed
    {
        get { return false; }
    }

    public Stat HealthMax => GetStat(StatType.HealthMax);

    /// <summary>
    /// Negative health counts as 0. For example, 40 of 100 gives 0.4.
    /// </summary>
    public float healthPercent => Mathf.Max(0, Health.value)/HealthMax.value;

    /// <summary>
    /// This event is raised with health divided by max health each time Health changes.
    /// </summary>
    public event Action<float> HealthChanged = a => { };

    public bool Dead => Data.Dead;

    public virtual bool Attackable => !Dead;

    public virtual bool CanReceiveCriticalHit => true;

    public bool IsLayer(string layerName)
    {
        return gameObject.layer == LayerMask.NameToLayer(layerName);
    }

    public Sound Sound
    {
        get
        {
            if (m_Sound != null)
            {
                return m_Sound;
            }

            // The lookup result is cached, but the Unity null check finds the component again if
            // the cached one was destroyed.
            return m_Sound = GetComponent<Sound>();
        }
    }

    public Attractor AttractorReference
    {
        get
        {
            if (m_attractor != null)
            {
                return m_attractor;
            }

            return m_attractor = GetComponentInChildren<Attractor>();
        }
    }

    /// <summary>
    /// Reads the position from the networked transform component rather than from the Unity
    /// transform; the component is looked up once and then reused.
    /// </summary>
    public Vector3 DataPosition
    {
        get
        {
            if (m_NetTransform == null)
            {
                m_NetTransform = GetComponent<NetObjects.NetTransformBehaviour>();
            }

            return m_NetTransform.Position;
        }
    }

    public Quaternion Rotation
    {
        get
        {
            // Unity's overloaded null check is true once the object has been destroyed, so a
            // default value is returned instead of throwing.
            if (transform == null)
            {
                return Quaternion.identity;
            }

            return transform.rotation;
        }
    }

    public Vector3 Position
    {
        get
        {
            if(transform == null){
                return Vector3.zero;
            }

            return transform.position;
        }
    }

    /// <summary>
    /// OnInit installs this as Health.onDelta. It limits increases so health never exceeds max. For
    /// example, at health 90 and max 100, a delta of +25 becomes +10. Decreases pass unchanged, and
    /// Stat.value clamps the result at 0.
    /// </summary>
    protected virtual float HealthDelta(Stat health, float delta)
    {
        if (health.value + delta > HealthMax.value)
        {
            delta = HealthMax.value - health.value;
        }
        return delta;
    }

    protected virtual bool DiesOnZeroHealth 
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Subscribed to Health.OnChange. Only the side with authority triggers death. The !Dead check
    /// stops a second AuthDie, and any health at or below Mathf.Epsilon counts as zero.
    /// </summary>
    protected virtual void HealtChanged(Stat health)
    {
        HealthChanged(health.value/HealthMax.value);

        if(HasAuthority && health.value <= Mathf.Epsilon && !Dead && DiesOnZeroHealth)
        {
            AuthDie();
        }

    }

    public void CmdPlaySound(SoundType soundType)
    {
        Sound.CmdPlay(soundType, 10);
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterCommandHandler<ObjModelHitCmd>(ReceiveHitCmd);
        Identity.RegisterCommandHandler<ObjModelThrowHitCmd>(ReceiveThrowHitCmd);
        Identity.RegisterCommandHandler<ObjModelGetHitCmd>(ReceiveGetHitCmd);
        Identity.RegisterRPCHandler<ObjModelGetHitRpc>(ReceiveGetHitRpc);
        // CommandDie ends up here, and AuthDie refuses to act without authority.
        Identity.RegisterCommandHandler<ObjModelDieCmd>(cmd => AuthDie());
        Identity.RegisterRPCHandler<ObjModelDeadChange>(HandleDeadChangeEvent);
        // Applies a dead state already present in the data at init, because no dead-change RPC
        // arrives for it.
        HandleDeadState(Data.Dead);
        var health = Health;
        // Health may be missing from this object's stats, in which case no handlers are attached.
        if (health != null)
        {
            health.OnChange += HealtChanged;
            health.onDelta = HealthDelta;
        }
    }

    public override string DebugInfo => base.DebugInfo + "\nDead: " + Data.Dead;

    public void Hit(IObjectModel reciever, Vector3 point, bool applyEffects = true, bool strong = false, bool initiateOwnEffect = true)
	{
	    this.SendCommand(new ObjModelHitCmd
	    {
	        HitReceiver = reciever.uid,
	        Point = point,
	        ApplyEffects = applyEffects,
	        InitiaterOwnEffect = initiateOwnEffect,
            Strong = strong,
            IsMiss = reciever.HitMissed,
            CanReceiveCriticalHit = reciever.CanReceiveCriticalHit
	    });
	}

    protected virtual void ReceiveHitCmd(ObjModelHitCmd cmd)
    {
        // The base class sends no item or effects; subclasses can call SendGetHitCmd with their
        // own.
        SendGetHitCmd(cmd, "", null);
    }

    /// <summary>
    /// Runs on the attacker. A hit counts as a crit only if GetCrit returned more than 1 and the
    /// receiver allowed crits. Damage is the crit multiplier times GetDamage, so a multiplier of
    /// 1.5 and a roll of 20 give 30.
    /// </summary>
    protected void SendGetHitCmd(ObjModelHitCmd cmd, string itemId, List<HitEffect> attackEffects)
    {
        var crit = GetCrit(cmd.Point, cmd.HitReceiver);
        var isCrit = crit > 1 && cmd.CanReceiveCriticalHit;
        CmdPlaySound(isCrit ? SoundType.Crit : SoundType.Hit);
        Locator.ObjectCreator.VisualEffectCenter.CmdPlayAtPosition(isCrit ? VisualEffectType.Crit : VisualEffectType.Punch, cmd.Point);
        var damage = crit*GetDamage(cmd.Strong);

        if (isCrit && !cmd.IsMiss)
        {
            // Lifesteal applies only on a crit that did not miss, and only when the receiver UID
            // resolves to a Player or a Creature.
            var hasAttacker = Locator.ObjectCreator.Get<Player>(cmd.HitReceiver) != null
                              || Locator.ObjectCreator.Get<Creature>(cmd.HitReceiver) != null;

            if (hasAttacker)
            {
                var lifestealStat = GetStat(StatType.LifeSteal);
                if (lifestealStat != null)
                {
                    // With damage 30 and a LifeSteal of 20, health rises by 6 before HealthDelta
                    // caps it at max.
                    GetStat(StatType.Health).value += damage*(lifestealStat.value/100f);
                }
            }
        }

        this.SendCommand(new ObjModelGetHitCmd
        {
                Receiver = (uint) cmd.HitReceiver,
                Point = cmd.Point,
                Damage = damage,
                IsCrit = isCrit,
                IsMiss = cmd.IsMiss,
                Attacker = UID,
                IsThrowHit = false,
                ApplyEffects = cmd.ApplyEffects,
                InitiateOwnEffect = cmd.InitiaterOwnEffect,
                ItemId = itemId,
                AttackEffects = attackEffects
        });
    }

    /// <summary>
    /// Requires authority. Base damage is a roll between the weapon's tmin and tmax, multiplied by
    /// the crit multiplier and by GetDamage. For example, 8 × 1 × 5 gives 40. An unknown item rolls
    /// nothing, so damage stays 0 and no get-hit command is sent.
    /// </summary>
    protected virtual void ReceiveThrowHitCmd(ObjModelThrowHitCmd cmd)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't throw hit without authority!");
            return;
        }
        var crit = GetCrit(cmd.Point, cmd.HitReceiver);
        float damage = 0;
        if (Weapon.Has(cmd.ItemId))
        {
            Weapon weaponInfo = Weapon.Info(cmd.ItemId);
            damage += UnityEngine.Random.Range(weaponInfo.tmin, weaponInfo.tmax);
        }
        damage = crit * damage * GetDamage(false, false);
        var isCrit = crit > 1;
        CmdPlaySound(isCrit ? SoundType.Crit : SoundType.Hit);
        if (damage > 0)
        {
            this.SendCommand(new ObjModelGetHitCmd
            {
                Receiver = (uint)cmd.HitReceiver,
                Point = cmd.Point,
                Damage = damage,
                IsCrit = isCrit,
                IsMiss = cmd.IsMiss,
                ApplyEffects = true,
                InitiateOwnEffect = true,
                Attacker = UID,
                IsThrowHit = true,
                ItemId = cmd.ItemId
            });
        }
    }

    /// <summary>
    /// Returns a damage multiplier. CritChance is a percentage and doubles on a backstab: 25
    /// becomes 0.25, then 0.5. If the random roll is below that, the result is CritModifier / 100
    /// (150 gives 1.5); otherwise it is 1.
    /// </summary>
    protected float GetCrit(Vector3 hitPosition, UID hitReceiver) 
    {
        var statCrit = GetStat(StatType.CritChance);

        if (statCrit == null)
        {
            return 1;
        }

        var critProb = statCrit.value/100;
        var reciever = Locator.ObjectCreator.Get(hitReceiver);

        if (reciever != null && IsBackstabHit(hitPosition, reciever.transform.forward))
        {
            critProb *= 2;
        }

        if (critProb > UnityEngine.Random.value)
        {
            return GetStat(StatType.CritModifier).value/100;
        }
        return 1;
    }

    /// <summary>
    /// DamageModifier is a percentage, and 1 is used when it is missing. For example, min 10, max
    /// 20 and a modifier of 120 give a roll in [10, 20] times 1.2. Without DamageMin the damage is
    /// 0.
    /// </summary>
    protected virtual float GetDamage(bool isStrong, bool isHit = true)
    {
        float mod = 1.0f;
        var modStat = GetStat(StatType.DamageModifier);
        if(modStat != null)
        {
            mod = modStat.value / 100;
        }
        if(GetStat(StatType.DamageMin) == null)
        {
            return 0;
        }

        var min = GetStat(StatType.DamageMin).value;
        var max = GetStat(StatType.DamageMax).value;
        return UnityEngine.Random.Range(min, max) * mod;
    }

    protected virtual bool IsBackstabHit(Vector3 hitPosition, Vector3 recieverForward)
    {
        var vec = (transform.position - hitPosition).WithY(0);

        // Angle in degrees, on the ground, between the way from the hit point back to this attacker and the
        // receiver's back; under 40 counts as a backstab.
        var rotcos = UnityEngine.Mathf.Acos(UnityEngine.Vector3.Dot(vec, -recieverForward)/(vec.magnitude*recieverForward.magnitude));
        var rot = rotcos*180/UnityEngine.Mathf.PI;

        return rot < 40;
    }

    /// <summary>
    /// Damages this object directly: the receiver is its own UID, and the miss flag is its own
    /// HitMissed.
    /// </summary>
    public virtual void CmdGetHit(UID attacker, Vector3 point, float damage, bool isCrit = false)
    {
        this.SendCommand(new ObjModelGetHitCmd
        {
                Receiver = (uint) UID,
                Point = point,
                Damage = damage,
                IsCrit = isCrit,
                IsMiss = HitMissed,
                Attacker = attacker,
                IsThrowHit = false
        });
    }

    /// <summary>
    /// A miss leaves health unchanged but still records the attacker and sends the RPC with IsMiss
    /// set. The health write goes through Stat.value, so fixed stats ignore it. With authority,
    /// reaching zero runs HealtChanged and AuthDie inside this call, so Data.Dead is already true
    /// at the pain-sound check.
    /// </summary>
    protected virtual void ReceiveGetHitCmd(ObjModelGetHitCmd cmd)
    {
        if (!cmd.IsMiss)
        {
            Health.value -= cmd.Damage;
        }
        Data.LastAttacker = cmd.Attacker;
        SetDirty("GetHit");
        if (!cmd.IsMiss && !Data.Dead)
        {
            CmdPlaySound(SoundType.Pain);
        }

        this.SendRpc(new ObjModelGetHitRpc
        {
                Point = cmd.Point,
                IsCrit = cmd.IsCrit,
                IsMiss = cmd.IsMiss,
                Damage = cmd.Damage
        });
    }

    protected virtual void ReceiveGetHitRpc(ObjModelGetHitRpc rpc)
    {
    }

    public void CommandDie()
    {
        this.SendCommand(new ObjModelDieCmd());
    }

    /// <summary>
    /// The order matters. Dead is set before health is set to 0, so the OnChange call back into
    /// HealtChanged does not die again. Health is zeroed before AuthFix, because fixed stats ignore
    /// writes. SetDirty then syncs the data, and the RPC informs the other sides.
    /// </summary>
    protected virtual void AuthDie()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't die without authority!");
            return;
        }
        Data.Dead = true;
        Health.value = 0;
        AuthFix();
        SetDirty();
        this.SendRpc(new ObjModelDeadChange
        {
            Dead = true
        });
    }

    /// <summary>
    /// Requires authority. Restores health to max, clears Dead, unfixes every stat, marks data
    /// dirty and broadcasts the alive state.
    /// </summary>
    public virtual void AuthResurrect(bool _isAfterRevive = false)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't ressurect without authority!");
            return;
        }
        Health.value = HealthMax.value;
        Data.Dead = false;
        AuthFix(false);
        SetDirty();
        this.SendRpc(new ObjModelDeadChange
        {
            Dead = false
        });
    }

    /// <summary>
    /// Runs wherever the RPC arrives. It copies the flag into the local data before raising
    /// OnDeadChanged and the subclass hook.
    /// </summary>
    protected virtual void HandleDeadChangeEvent(ObjModelDeadChange rpc)
    {
        if (rpc.Dead)
            Sound.CmdPlay(SoundType.Dead,10);
        Data.Dead = rpc.Dead;
        OnDeadChanged(rpc.Dead);
        HandleDeadState(rpc.Dead);
    }

    protected virtual void HandleDeadState(bool dead)
    {
    }

    /// <summary>
    /// Coroutine. With the ragdoll kinematic and the colliders off, the object sinks 0.5 units per
    /// second for the given number of seconds, so 4 seconds moves it about 2 units. Only the side
    /// with authority removes it afterwards.
    /// </summary>
    protected IEnumerator Disappearing(float time)
    {
        var collders = GetComponents<Collider>();
        if (GetComponent<Ragdoll>() != null)
        {
            GetComponent<Ragdoll>().SetKinematic(true);
        }

        foreach (var col in collders)
        {
            col.enabled = false;
        }
        var end = Time.time + time;
        while (Time.time < end)
        {
            transform.Translate(Vector3.down*0.5f*Time.deltaTime);
            yield return null;
        }

        if (HasAuthority)
        {
            Remove();
        }
    }

    protected void SetRenderersEnable(bool state)
    {
        // Passing true includes renderers on inactive children.
        var meshRenderers = GetComponentsInChildren<Renderer>(true);
        foreach (var r in meshRenderers)
        {
            r.enabled = state;
        }
    }
}
