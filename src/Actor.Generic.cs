/*
 * An abstract networked actor component that holds timed effects and hit effects in its data and
 * shows light objects attached to the actor. Methods named Cmd* send commands, the handlers
 * registered in OnInit route those commands to the matching Auth* methods, and the Auth* methods
 * change Data, call SetDirty and send RPCs that raise the EffectAdded, EffectRemoved and
 * NotificationCalled events on receivers. On the authority, OnUpdate advances each effect and ends
 * stuns when their time has passed. On other peers, PreDeserialize binds Data before the stream is
 * applied, and PostDeserialize then initialises effects and rebuilds the cave diamond, flashlight
 * and heater lights from the received flags. Hits run through ReceiveHitCmd and ReceiveGetHitCmd,
 * which roll each hit effect's percent chance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using UnityEngine;
using UnityEngine.Serialization;
using NewNetMsg;


/// <summary>
/// Requires an AuraHolder on the same GameObject; the AuraHolder property finds it, and the
/// Cmd*Aura methods forward to it.
/// </summary>
[RequireComponent (typeof (AuraHolder))]
public abstract class Actor<T> : ObjectModel<T>, IActor
    where T : ActorData, new()
{
    /// <summary>
    /// Effect ids added on the authority every time effects are reset, which includes creation of
    /// the initial data; FormerlySerializedAs keeps values saved under the older field name.
    /// </summary>
    [FormerlySerializedAs("baseEffects")]
    [SerializeField]
    List<string> m_BaseEffects;

    /// <summary>
    /// Inspector hit effects that OwnMakeHitEffects places ahead of the data's target list; they
    /// live outside Data, so AuthClearEffects leaves them in place.
    /// </summary>
    [FormerlySerializedAs("hitEffects")]
    [SerializeField]
    List<HitEffect> m_BaseHitEffects;

    /// <summary>
    /// Local-space offset: DropPosition rotates it by the actor's rotation before adding it.
    /// </summary>
    [FormerlySerializedAs("dropPositionOffset")]
    [SerializeField]
    Vector3 m_DropPositionOffset = Vector3.zero;

    [SerializeField]
    [FormerlySerializedAs("busyNodesInSize ")]
    float m_BusyNodesInSize = 2f;

    protected IEnumerable<string> BaseEffects
    {
        get { return m_BaseEffects; }
    }

    /// <summary>
    /// Builds a new list on every read, with inspector hit effects first and then
    /// Data.OwnMakeHitEffectsForTarget; editing the returned list changes neither source.
    /// </summary>
    protected List<HitEffect> OwnMakeHitEffects
    {
        get { return m_BaseHitEffects.Concat(Data.OwnMakeHitEffectsForTarget).ToList(); }
    }
    /// <summary>
    /// Returns the data's own list rather than a copy, unlike OwnMakeHitEffects.
    /// </summary>
    protected List<HitEffect> OwnGetHitEffects
    {
        get { return Data.OwnGetHitEffectsForSelf; }
    }
    public IEnumerable<Effect> Effects
    {
        get { return Data.Effects; }
    }
    List<EffectAura> m_EffectAuras = new List<EffectAura>();

    /// <summary>
    /// Events start with an empty handler so they can be raised without null checks; the RPC
    /// handlers in OnInit raise them on receiving peers.
    /// </summary>
    public event Action<Effect> EffectAdded = a => { };
    public event Action<Effect> EffectRemoved = a => { };

    public event Action<string> NotificationCalled = a => { };

    protected virtual bool HasCustomDeathAnimation
    {
        get { return false; }
    }

    /// <summary>
    /// AuthActivateEffect passes the effect id as the key when it warns about an effect the actor
    /// does not have.
    /// </summary>
    DebugLogLimiter<string> m_ActivateEffectLimiter = new DebugLogLimiter<string>();

    public Stat Speed
    {
        get { return GetStat(StatType.Speed); }
    }
    /// <summary>
    /// After the base data is created, effects are reset so a fresh actor starts with only its base
    /// effects.
    /// </summary>
    public override void CreateInitialData()
    {
        base.CreateInitialData();
        AuthResetEffects();
    }
    /// <summary>
    /// Clearing must come first: AuthAddEffect stacks onto an existing effect with a matching id,
    /// so restoring without clearing would stack base effects onto the effects already present.
    /// </summary>
    protected virtual void AuthResetEffects()
    {
        AuthClearEffects();
        RestoreEffects();
    }
    protected virtual void RestoreEffects()
    {
        foreach (var effect in m_BaseEffects)
            AuthAddEffect(effect);
    }

    /// <summary>
    /// Commands run the Auth* methods, which check authority themselves, and RPCs only raise
    /// events, so receivers change no effect state here.
    /// </summary>
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        Identity.RegisterCommandHandler<Transport.ActorAddEffectCmd>( cmd => AuthAddEffect(cmd.EffectId, cmd.DontStack));
        Identity.RegisterCommandHandler<Transport.ActorRemoveEffectCmd>( cmd => AuthFinishEffect(cmd.EffectId));
        Identity.RegisterCommandHandler<Transport.ActorActivateEffectCmd>(cmd => AuthActivateEffect(cmd.EffectId, cmd.Active));
        Identity.RegisterCommandHandler<Transport.ActorAddOrRemoveHitEffectCmd>(cmd => AuthAddOrRemoveHitEffect(cmd.HitEffect, cmd.Activation, cmd.Target, cmd.Add));

        Identity.RegisterRPCHandler<Transport.ActorAddEffectRpc>( rpc => EffectAdded(rpc.Effect));
        // The received text is a key such as "Effect:AntiStunning"; it goes through T() on the
        // receiving side before the event is raised.
        Identity.RegisterRPCHandler<Transport.ActorShowNotificationRpc>(rpc => NotificationCalled(rpc.NotificationText.T()));
        Identity.RegisterRPCHandler<ActorRemoveEffectRpc>( rpc => EffectRemoved(rpc.Effect));
    }

    ///<summary>
    ///<para>Called right before the object is deserialized when the stream data is applied.</para>
    ///<para>Called on the client</para>
    ///</summary>
    protected override void PreDeserialize()
    {
        base.PreDeserialize();
        // Binds the data to this actor and Locator before the stream is applied; PostDeserialize
        // relies on this when it calls InitEffects.
        Data.Init(this, Locator);
    }

    ///<summary>
    ///<para>Called right after the object is deserialized when the stream data is applied.</para>
    ///<para>Called on the client</para>
    ///</summary>
    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        // The AuthSet* methods return early without authority, so this is how other peers bring
        // their light objects in line with the received flags.
        Data.InitEffects();
        UpdateCaveDiamondView();
        UpdateFlashLightView();
        UpdateHeaterView();
    }
    /// <summary>
    /// Only the authority removes finished effects from Data, so the OnFinish subscription follows
    /// authority: it is added on gaining authority and dropped on losing it.
    /// </summary>
    public override void OnAuthority(bool hasAuthority)
    {
        base.OnAuthority(hasAuthority);
        foreach (var effect in Data.Effects)
        {
            if (hasAuthority)
                effect.OnFinish += AuthEffectFinished;
            else
                effect.OnFinish -= AuthEffectFinished;
        }
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        if (!HasAuthority)
            return;

        bool setDirty = false;
        var effectsFinished = new List<Effect>();
        // Loops over a copy so that it stays valid if Data.Effects changes while an effect
        // updates.
        foreach (var effect in Effects.ToList())
        {
            // A true result marks the data dirty and records the effect id for the optional debug
            // reason.
            if (effect.Update(Time.deltaTime))
            {
                setDirty = true;
                effectsFinished.Add(effect);
            }
        }
        // The reason string is built only when dirty reasons are displayed, and stays empty
        // otherwise.
        var reason = string.Empty;
        if (setDirty)
        {
            if (Locator.DebugSettings.DisplayDirtyReasons)
                reason = "Actor.Update: " + string.Join(", ", effectsFinished.Select(e => e.Id).ToArray());
            SetDirty(reason);
        }

        // StunTimeout is passed by ref so AuthCheckTimeout can change it; once the check reports
        // that StunDuration has passed, control leaves the stunned state.
        if (AuthCheckTimeout(ref Data.StunTimeout, Data.StunDuration))
            Control.AuthStunOver();
    }

    /// <summary>
    /// Cached after the first successful lookup; a null result is not stored, so later reads call
    /// GetComponent again. Ragdoll, Animator and AuraHolder follow the same pattern.
    /// </summary>
    IControl m_Control;

    public IControl Control
    {
        get { 
            if (m_Control != null) return m_Control;
            return m_Control = GetComponent<IControl>();
        }
    }

    Ragdoll m_Ragdoll;
    public Ragdoll Ragdoll
    {
        get { 
            if (m_Ragdoll != null)
                return m_Ragdoll;
            return m_Ragdoll = GetComponent<Ragdoll>();
        }
    }

    Animator m_Animator;
    public Animator Animator
    {
        get { 
            if (m_Animator != null)
                return m_Animator;
            // Searches child objects as well, since the animator can sit on a child of the model.
            return m_Animator = GetComponentInChildren<Animator>();
        }
    }

    AuraHolder m_AuraHolder;
    public AuraHolder AuraHolder
    {
        get {
            if (m_AuraHolder != null) return m_AuraHolder;
            return m_AuraHolder = GetComponent<AuraHolder>();
        }
    }

    public void CmdAddAura (string effectId, float range, AuraTarget target)
    {
        AuraHolder.CmdAddAura(effectId, range, target);
    }

    public void CmdRemoveAura (string effectId)
    {
        AuraHolder.CmdRemoveAura(effectId);
    }

    public void CmdClearAuras()
    {
        AuraHolder.CmdClearAuras();
    }

    /// <summary>
    /// Local offset of the head above the pivot, 2 units up by default; the stun visual, the cave
    /// diamond light and DropPosition all use it.
    /// </summary>
    protected virtual Vector3 Head
    {
        get { return Vector3.up * 2f; }
    }

    /// <summary>
    /// World point half a unit above Head plus the rotated offset; with the defaults (Head.y 2,
    /// zero offset) items drop 2.5 units above transform.position.
    /// </summary>
    protected Vector3 DropPosition
    {
        get { return transform.position + new Vector3(0f, Head.y + 0.5f) + transform.rotation * m_DropPositionOffset; }
    }
    public virtual void AuthStun(float duration)
    {
        // An immune actor only raises the local notification event; no sound, visual or stun is
        // applied.
        if (Data.HasEffect("AntiStunning") || Data.HasEffect("StunResist"))
        {
            NotificationCalled("Effect:AntiStunning".T());
            return;
        }
        Sound.CmdPlay(SoundType.ActorStunned, 10.0f);
        Locator.ObjectCreator.VisualEffectCenter.CmdPlayAtOffset(VisualEffectType.Stun, this, Head, duration, false);
        Control.AuthStun();
        // StunTimeout plus StunDuration is treated as the end of the current stun. A new stun
        // replaces it only if none is running (negative StunTimeout) or if it ends later. Example:
        // current end 105, time 103: a duration of 1 ends at 104 and is ignored, while a duration
        // of 3 ends at 106 and replaces it. The sound, the visual and Control.AuthStun run in
        // either case.
        var timeout = Data.StunTimeout + Data.StunDuration;
        var newtimeout = Locator.ObjectCreator.DayNightControl.Time + duration;
        if (Data.StunTimeout < 0 || newtimeout > timeout) {
            Data.StunDuration = duration;
            Data.StunTimeout = StartTimeout();
            SetDirty("Actor.Stun");
        }
    }
    /// <summary>
    /// True while DroppingAfterDeath is throwing items; it becomes false just before the
    /// coroutine's last wait.
    /// </summary>
    public bool DroppingItems { get; private set; }

    /// <summary>
    /// Stores the flag and the light prefab id in Data so other peers can rebuild the heater after
    /// deserializing, then updates the local view.
    /// </summary>
    public void AuthSetHeaterEnabled(bool value, string lightId = null)
    {
        if (!HasAuthority) return;

        Data.HeaterOn = value;
        Data.HeaterLightId = lightId;
        SetDirty(string.Format("HeaterOn: {0}", value));

        UpdateHeaterView();
    }

    Light m_heaterLight;
    IEnumerator m_heaterFadeRoutine;

    /// <summary>
    /// Creates the light when the heater is on and no light exists. When it is off, the light fades
    /// out instead of being destroyed at once, and a non-null m_heaterFadeRoutine stops a second
    /// fade from starting.
    /// </summary>
    private void UpdateHeaterView()
    {
        if (Data.HeaterOn && m_heaterLight == null)
        {
            // The prefab is looked up by HeaterLightId, spawned as a child of the actor, and must
            // carry a Light component.
            var prefab = PrefabStorage.Get<PoolObject>(Data.HeaterLightId);
            m_heaterLight = Instantiate (prefab, transform).GetComponent<Light>();
            m_heaterLight.transform.localPosition = Vector3.up * 2f;
            m_heaterLight.transform.localRotation = Quaternion.identity;
        }
        else if (!Data.HeaterOn && m_heaterLight != null && m_heaterFadeRoutine == null)
        {
            m_heaterFadeRoutine = HeaterLightFadeAway();
            StartCoroutine(m_heaterFadeRoutine);
        }
    }

    /// <summary>
    /// Lowers intensity by 2 per second, so a light of intensity 1 goes dark in about half a
    /// second. It then destroys the light and clears both fields so a new heater light can be
    /// created.
    /// </summary>
    private IEnumerator HeaterLightFadeAway()
    {
        while (m_heaterLight.intensity > 0)
        {
            m_heaterLight.intensity = Mathf.MoveTowards (m_heaterLight.intensity, 0f, Time.deltaTime * 2f);
            yield return null;
        }
        Destroy (m_heaterLight.gameObject);
        m_heaterLight = null;
        m_heaterFadeRoutine = null;
    }


    public void AuthSetCaveDiamondEnabled (bool value)
    {
        if (!HasAuthority) return;

        Data.CaveDiamondOn = value;
        SetDirty("CaveDiamondEnabled: " + value.ToString());

        UpdateCaveDiamondView();
    }

    GameObject m_CaveDiamondGameObject;
    /// <summary>
    /// Set once Destroy has been called on the diamond object while the reference is still held; it
    /// makes UpdateCaveDiamondView build a new object rather than reuse the one waiting to be
    /// destroyed.
    /// </summary>
    bool m_DiamondInDestoryQueue;

    private void UpdateCaveDiamondView()
    {
        if (Data.CaveDiamondOn)
        {
            if (m_CaveDiamondGameObject == null || m_DiamondInDestoryQueue) // Destroy method is slow, we can't know when actual destroy proceeds
            {
                // A pixel-lit point light with range 10, parented with worldPositionStays false so
                // that localPosition Head puts it at the actor's head.
                m_CaveDiamondGameObject = new GameObject("CaveDiamondLight");
                var caveDaimondLight = m_CaveDiamondGameObject.AddComponent<Light>();
                caveDaimondLight.color = new Color(200f / 255f, 1f, 1f);
                caveDaimondLight.range = 10;
                caveDaimondLight.renderMode = LightRenderMode.ForcePixel;
                m_CaveDiamondGameObject.transform.SetParent(transform, false);
                m_CaveDiamondGameObject.transform.localPosition = Head;

                m_DiamondInDestoryQueue = false;
            }
        }
        else if (!Data.CaveDiamondOn && m_CaveDiamondGameObject != null)
        {
            // The reference is kept after Destroy; the flag marks it as pending destruction.
            Destroy(m_CaveDiamondGameObject);
            m_DiamondInDestoryQueue = true;

        }
    }

    public void AuthSetFlashLightEnabled(bool value)
    {
        if (!HasAuthority) return;

        Data.FlashLightOn = value;
        SetDirty("FlashLightEnabled: " + value.ToString());
        
        UpdateFlashLightView();
    }

    GameObject m_FlashLightGameObject;
    
    private void UpdateFlashLightView()
    {
        if (Data.FlashLightOn && m_FlashLightGameObject == null)
        {
            m_FlashLightGameObject = new GameObject("Flashlight");
            var flashLight = m_FlashLightGameObject.AddComponent<Light>();
            flashLight.type = LightType.Spot;
            flashLight.color = new Color(1f, 0.93f, 0.55f);
            flashLight.spotAngle = 60f;
            flashLight.range = 16;
            flashLight.intensity = 2;
            flashLight.shadows = LightShadows.Soft;
            flashLight.renderMode = LightRenderMode.ForcePixel;
            // Parents the light to a chest bone found by path under the Animator's transform; the
            // local position and rotation below are relative to that bone.
            m_FlashLightGameObject.transform.SetParent(Animator.transform.Find("CATRigHips001/CATRigSpine/CATRigChest"), false);
            m_FlashLightGameObject.transform.localPosition = new Vector3(-0.79f, -0.021f, 0.013f);
            m_FlashLightGameObject.transform.localRotation = Quaternion.Euler(-100.6f, -95.8f, 97.3f);
        }
        else if (!Data.FlashLightOn && m_FlashLightGameObject != null)
        {
            // Unlike the cave diamond, the reference is cleared at once, so turning the light back
            // on always builds a new one.
            Destroy(m_FlashLightGameObject);
            m_FlashLightGameObject = null;
        }
    }

    /// <summary>
    /// Auras and effects are cleared on the authority before the base death handling runs.
    /// </summary>
    protected override void AuthDie()
    {
        if (AuraHolder != null) 
            AuraHolder.AuthClearAuras();

        AuthClearEffects();
        base.AuthDie();
    }

    /// <summary>
    /// Subclasses with a custom death animation skip this block. Otherwise death turns the ragdoll
    /// on and control off, and revival reverses both; a missing component is skipped.
    /// </summary>
    protected override void HandleDeadState(bool dead)
    {
        base.HandleDeadState(dead);
        if (!HasCustomDeathAnimation)
        {
            if (Ragdoll != null )
                Ragdoll.Active(dead);
            if (Control != null)
                Control.SetActive(!dead);
        }
    }

    /// <summary>
    /// Coroutine that empties the given list from its end. It throws one item every 0.2 s at a
    /// random point within 0.6 units of dropPosition on x and z, with a random upward direction,
    /// and removes null entries without waiting.
    /// </summary>
    protected virtual IEnumerator DroppingAfterDeath (List<Item> items, Vector3 dropPosition)
    {
        DroppingItems = true;
        while (items.Count > 0)
        {
            if (items[items.Count - 1] == null || items[items.Count - 1] == null)
            {
                items.RemoveAt(items.Count - 1);
                continue;
            }
            var direction = new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), 0.5f, UnityEngine.Random.Range(-0.6f, 0.6f));
            ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, items[items.Count - 1], dropPosition + new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), 0, UnityEngine.Random.Range(-0.6f, 0.6f)), direction, this, false, true, null);
            items.RemoveAt(items.Count - 1);
            yield return m_WaitDrop;
        }
        DroppingItems = false;
        yield return m_WaitDrop;
    }
    /// <summary>
    /// A single static wait instance that every yield in DroppingAfterDeath reuses.
    /// </summary>
    static readonly WaitForSeconds m_WaitDrop = new WaitForSeconds(0.2f);
    /// <summary>
    /// When this actor lands a hit, it forwards a get-hit command carrying its make-hit effects and
    /// then rolls each make-hit-for-self effect. The integer Random.Range(0, 100) returns 0 to 99,
    /// so a chance of 25 passes for 25 of the 100 values and a chance of 100 always passes.
    /// </summary>
    protected override void ReceiveHitCmd(Transport.ObjModelHitCmd cmd)
    {
        SendGetHitCmd(cmd, "", OwnMakeHitEffects);
        foreach (var hitEffect in Data.OwnMakeHitEffectsForSelf)
        {
            if (UnityEngine.Random.Range(0, 100) < hitEffect.chance)
                AuthAddEffect(hitEffect.id);
        }
    }
    protected override void ReceiveGetHitCmd(Transport.ObjModelGetHitCmd cmd)
    {
        base.ReceiveGetHitCmd(cmd);
        if (cmd.IsMiss)
            return;
        if (cmd.ApplyEffects)
        {
            // The item's own hit effect is added only when EffectStorage knows its id; attack
            // effects must also pass the storage check before their chance is rolled.
            var item = new Item(cmd.ItemId);
            var hitEffectId = item.hitEffectId;
            if (Locator.EffectStorage.Has(hitEffectId))
                AuthAddEffect(hitEffectId);

            if (cmd.AttackEffects != null)
            {
                foreach (var hitEffect in cmd.AttackEffects)
                {
                    if (Locator.EffectStorage.Has(hitEffect.id) && UnityEngine.Random.Range(0, 100) < hitEffect.chance)
                        AuthAddEffect(hitEffect.id);
                }
            }
        }
        
        // Own get-hit effects: self ones are rolled onto this actor, and target ones are sent as
        // add-effect commands addressed to the attacker's uid.
        if (cmd.InitiateOwnEffect)
        {
            foreach (var hitEffect in OwnGetHitEffects)
            {
                if (UnityEngine.Random.Range(0, 100) < hitEffect.chance)
                    AuthAddEffect(hitEffect.id);
            }

            foreach (var hitEffect in Data.OwnGetHitEffectsForTarget)
            {
                if (UnityEngine.Random.Range(0, 100) < hitEffect.chance)
                    SendCommand(new Transport.ActorAddEffectCmd { Receiver = (uint)cmd.Attacker, EffectId = hitEffect.id });
            }
        }

        // Only a Player attacker carrying Poison passes it on: this actor requests Poisoning and
        // the attacker is told to remove Poison. A failed lookup also fails the Player check and
        // returns.
        var attacker = Locator.ObjectCreator.Get<IActor>(cmd.Attacker);
        if (!(attacker is Player))
            return;

        var poisoned = attacker.Effects.FirstOrDefault(e => e.Id == "Poison") != null;
        if (poisoned)
        { 
            CmdAddEffect("Poisoning");
            SendCommand(new Transport.ActorRemoveEffectCmd { EffectId = "Poison", Receiver = (uint)attacker.uid });
        }
    }

    public bool HasEffect(string effectId)
    {
        return Data.HasEffect(effectId);
    }
    /// <summary>
    /// OnHit picks the make-hit lists; any other activation picks the get-hit lists.
    /// </summary>
    public IEnumerable<HitEffect> GetHitEffects(HitEffectActivation activation, HitEffectTarget target)
    {
        if (activation == HitEffectActivation.OnHit)
        {
            if (target == HitEffectTarget.Self)
                return Data.OwnMakeHitEffectsForSelf;
            else
                return Data.OwnMakeHitEffectsForTarget;
        }
        else
        {
            if (target == HitEffectTarget.Self)
                return Data.OwnGetHitEffectsForSelf;
            else
                return Data.OwnGetHitEffectsForTarget;
        }
    }

    /// <summary>
    /// Sends a command instead of acting directly, so callers without authority can request the
    /// change; the handler registered in OnInit calls AuthAddEffect.
    /// </summary>
    public void CmdAddEffect(string effectId, bool dontStack = false)
    {
        SendCommand(new Transport.ActorAddEffectCmd
        {
            EffectId = effectId,
            DontStack = dontStack
        });
    }

    public void CmdFinishEffect(string effectId)
    {
        SendCommand(new Transport.ActorRemoveEffectCmd
        {
            EffectId = effectId
        });
    }
    public void CmdActivateEffect(string effectId, bool active)
    {
        SendCommand(new Transport.ActorActivateEffectCmd()
        {
            EffectId = effectId,
            Active = active
        });
    }

    public void CmdAddOrRemoveHitEffect(HitEffect hitEffect, HitEffectActivation activation, HitEffectTarget target, bool add)
    {
        SendCommand(new Transport.ActorAddOrRemoveHitEffectCmd
        {
            HitEffect = hitEffect,
            Activation = activation,
            Target = target,
            Add = add
        });
    }

    /// <summary>
    /// Returns the new or stacked effect, or null when the call lacks authority, an immunity or
    /// resistance blocks the effect, or creation or stacking yields nothing.
    /// </summary>
    protected virtual Effect AuthAddEffect(string effectId, bool dontStack = false)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Cant add effect without authority!");
            return null;
        }

        if(effectId == "Stunning")
        {
            if (Data.HasEffect("AntiStunning") || Data.HasEffect("StunResist"))
            {
                SendRpc(new Transport.ActorShowNotificationRpc { NotificationText = "Effect:AntiStunning" });
                return null;
            }
            // Float roll against the resistance stat: a value of 30 resists about 30% of stun
            // attempts, and 100 or more resists every one.
            if(UnityEngine.Random.Range(0f,100f) < GetStat(StatType.StunningResistence).value) {
                SendRpc(new Transport.ActorShowNotificationRpc { NotificationText = "Effect:StunningResistence" });
                return null;
            }
        }

        // Trap effects are refused while AntiTrap is active, and receivers get an evasion
        // notification instead.
        if (effectId == "SimpleTrapActive" ||
            effectId == "AdvancedTrapActive" ||
            effectId == "IronTrapActive" ||
            effectId == "SpikedTrapActive" ||
            effectId == "SteelTrapActive" ||
            effectId == "ElectricTrapActive" )
        {
            if (Data.HasEffect("AntiTrap"))
            {
                SendRpc(new Transport.ActorShowNotificationRpc { NotificationText = "Skill:Evasion" });
                return null;
            }
        }

        // If no effect exists, a new one is created from storage. If one exists and dontStack is
        // set, the existing effect is returned with no RPC, data change or dirty mark. Otherwise
        // its Type selects the stacking method, and that method's result takes the place of
        // effect.
        var effect = GetEffect(effectId);
        if (effect == null)
        {
            effect = Locator.EffectStorage.CreateEffect(effectId);
        }
        else if (!dontStack)
        {
            switch (effect.Type)
            {
                case EffectType.Single:
                    effect = effect.Single();
                    break;
                case EffectType.Queue:
                    effect = effect.Queue();
                    break;
                case EffectType.Adding:
                    effect = effect.Adding();
                    break;
                case EffectType.Stack:
                    effect = effect.Stack();
                    break;
                case EffectType.Recreate:
                    effect = effect.Recreate();
                    break;
                case EffectType.Increment:
                    effect = effect.Increment();
                    break;
                case EffectType.SingleCounted:
                    effect = effect.SingleCounted();
                    break;
            }
        }
        else
        {
            return effect;
        }
        if (effect == null)
            return null;

        // OnFinish is subscribed before Perform, so an effect that finishes during Perform is
        // still removed from Data by AuthEffectFinished.
        effect.Init(this, Locator);

        Sound.CmdPlay(effect.Id, 10.0f, true);

        SendRpc(new Transport.ActorAddEffectRpc { Effect = effect }, true, Transport.Channel.ReliableSequenced);
        Data.AddEffect(effect);
        SetDirty("Actor.AddEffect");
        effect.OnFinish += AuthEffectFinished;
        effect.Perform();
        return effect;
    }

    /// <summary>
    /// Uses two passes so an exact Id match beats an earlier BaseId match: with effects [A whose
    /// BaseId is X, X], a query for X returns the second one.
    /// </summary>
    protected Effect GetEffect(string effectId)
    {
        int count = Data.Effects.Count;
        for (int i = 0; i < count; i++)
        {
            if (Data.Effects[i].Id == effectId)
                return Data.Effects[i];
        }
        for (int i = 0; i < count; i++)
        {
            if (Data.Effects[i].BaseId == effectId)
                return Data.Effects[i];
        }
        return null;
    }
    /// <summary>
    /// Toggles an existing effect. Deactivation sends the remove RPC and activation sends the add
    /// RPC, so receivers see the effect as removed or added while it stays in Data.
    /// </summary>
    protected void AuthActivateEffect(string effectId, bool isActive)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't activate effect without authority!", gameObject);
            return;
        }

        var effect = GetEffect(effectId);
        if (effect == null)
        {
            m_ActivateEffectLimiter.LogWarning(effectId, "Can't activate effect I don't have: " + effectId, gameObject);
            return;
        }

        effect.Activate(isActive);
        if (!isActive)
            SendRpc(new ActorRemoveEffectRpc { Effect = effect }, true, Transport.Channel.ReliableSequenced);
        else
            SendRpc(new Transport.ActorAddEffectRpc { Effect = effect }, true, Transport.Channel.ReliableSequenced);

        SetDirty("Actor.ActivateEffect");
    }


    /// <summary>
    /// Does nothing without authority or when no effect matches. This method does not remove the
    /// effect from Data; it finishes it, notifies receivers and marks the data dirty.
    /// </summary>
    protected void AuthFinishEffect(string effectId)
    {
        if (!HasAuthority) return;
        var effect = GetEffect(effectId);
        if (effect == null)
            return;

        effect.Finish();
        SendRpc(new ActorRemoveEffectRpc { Effect = effect }, true, Transport.Channel.ReliableSequenced);

        SetDirty("Actor.FinishEffect");
    }

    /// <summary>
    /// Routes to one of the four add or remove methods by activation and by the add flag; an
    /// activation that is neither OnHit nor OnReceiveHit is only logged.
    /// </summary>
    protected void AuthAddOrRemoveHitEffect(HitEffect hitEffect, HitEffectActivation activation, HitEffectTarget target, bool add)
    {
        if (activation == HitEffectActivation.OnHit)
        {
            if (add)
                AuthAddOwnMakeHitEffect(hitEffect, target);
            else
                AuthRemoveOwnMakeHitEffect(hitEffect, target);
        }
        else if (activation == HitEffectActivation.OnReceiveHit)
        {
            if (add)
                AuthAddOwnGetHitEffect(hitEffect, target);
            else
                AuthRemoveOwnGetHitEffect(hitEffect, target);
        }
        else
        {
            Debug.Log(string.Format("Invalid HitEffectType ({0})", target));
        }

    }

    /// <summary>
    /// Empties all four hit-effect lists, then finishes the first remaining effect with
    /// Finish(true) until Data.Effects is empty, which relies on finishing or RemoveEffect taking
    /// each effect out.
    /// </summary>
    protected virtual void AuthClearEffects()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't clear effects without authority!");
            return;
        }
        Data.OwnGetHitEffectsForSelf.Clear();
        Data.OwnMakeHitEffectsForSelf.Clear();
        Data.OwnGetHitEffectsForTarget.Clear();
        Data.OwnMakeHitEffectsForTarget.Clear();

        while (Data.Effects.Any())
        {
            var effect = Data.Effects.First();
            effect.Finish(true);
            if(Data.RemoveEffect(effect))
                Debug.LogErrorFormat("Erorr while removing effect {0} from creature {1} -- should have subscribed to Effect.OnFinish event with AuthEffectFinished!",effect.Id,name);
        }
        SetDirty("Actor.ClearEffects");
    }
    /// <summary>
    /// Unsubscribes first so the handler runs once per effect, then removes the effect from Data.
    /// </summary>
    protected virtual void AuthEffectFinished(Effect effect)
    {
        effect.OnFinish -= AuthEffectFinished;
        Data.RemoveEffect(effect);
        SetDirty("Actor.EffectFinished");
    }
    /// <summary>
    /// Sums CurrentDelta over every StatEffect behaviour of the given type in all effects, whether
    /// active or not; deltas of +5 and -2 give 3, and no match gives 0.
    /// </summary>
    public float GetDelta(StatType type)
    {
        var value = 0f;
        foreach (var effect in Data.Effects)
        {
            foreach (var behaviour in effect.Behaviours)
            {
                if (behaviour is StatEffect)
                {
                    var statEffect = behaviour as StatEffect;
                    if (statEffect.Type == type)
                        value += statEffect.CurrentDelta;
                }
            }
        }
        return value;
    }

    /// <summary>
    /// Returns the first non-default color for the stat among active effects, in Data.Effects
    /// order, or defaultColor when there is none.
    /// </summary>
    public Color GetColor(StatType type)
    {
        foreach (var effect in Data.Effects)
        {
            if (effect.Active)
            {
                foreach (var behaviour in effect.Behaviours)
                {
                    if (behaviour is StatEffect)
                    {
                        var statEffect = behaviour as StatEffect;
                        if (statEffect.Type == type && statEffect.Color != StatEffect.defaultColor)
                            return statEffect.Color;
                    }
                }
            }
        }
        return StatEffect.defaultColor;
    }



    /// <summary>
    /// Searches the inspector and data make-hit target effects by id; the for-self list is not
    /// included.
    /// </summary>
    public bool HasMakeHitEffect(string id)
    {
        return OwnMakeHitEffects.Any(e => e.id == id);
    }

    /// <summary>
    /// List.Remove takes out only the first equal entry, and the Add methods allow duplicates, so a
    /// hit effect added twice needs two removals. The other three methods work the same way.
    /// </summary>
    public void AuthRemoveOwnMakeHitEffect(HitEffect effect, HitEffectTarget target)
    {
        if (!HasAuthority) return;
        if (target == HitEffectTarget.Target)
            Data.OwnMakeHitEffectsForTarget.Remove(effect);
        else
            Data.OwnMakeHitEffectsForSelf.Remove(effect);
        
        SetDirty("Actor.RemoveOwnMakeHitEffect");
    }

    public void AuthAddOwnMakeHitEffect(HitEffect effect, HitEffectTarget target)
    {
        if (!HasAuthority) return;
        if (target == HitEffectTarget.Target)
            Data.OwnMakeHitEffectsForTarget.Add(effect);
        else
            Data.OwnMakeHitEffectsForSelf.Add(effect);
        SetDirty("Actor.AddOwnMakeHitEffect");
    }
    public void AuthRemoveOwnGetHitEffect(HitEffect effect, HitEffectTarget target)
    {
        if (!HasAuthority) return;
        if (target == HitEffectTarget.Target)
            Data.OwnGetHitEffectsForTarget.Remove(effect);
        else
            Data.OwnGetHitEffectsForSelf.Remove(effect);
        SetDirty("Actor.RemoveOwnGetHitEffect");
    }

    public void AuthAddOwnGetHitEffect(HitEffect effect, HitEffectTarget target)
    {
        if (!HasAuthority) return;
        if (target == HitEffectTarget.Target)
            Data.OwnGetHitEffectsForTarget.Add(effect);
        else
            Data.OwnGetHitEffectsForSelf.Add(effect);
        SetDirty("Actor.AddOwnGetHitEffect");
    }

    public static Exception logExceptions;

    protected virtual void OnDrawGizmosSelected()
    {
    }

    /// <summary>
    /// Shows "No stun" only when StunTimeout is exactly -1; effect progress is shown as Percent
    /// times 100.
    /// </summary>
    public override string DebugInfo
    {
        get
        {
            return base.DebugInfo
                   + "\n"
                   + (
                       Data.StunTimeout == -1
                           ? "No stun\n"
                           : "Stun timeout: " + Data.StunTimeout + " duration: " + Data.StunDuration + "\n"
                     )
                   + "Effects:\n"
                   + string.Join(string.Empty, Data.Effects.Select(e => " " + e.Id + " " + (e.Percent*100) + "%\n").ToArray())
                   + "MakeHit effects:\n"
                   + string.Join(string.Empty, OwnMakeHitEffects.Select(e => " " + e.id + " " + (e.chance+100) + "%\n").ToArray())
                   + "GetHit effects:\n"
                   + string.Join(string.Empty, OwnGetHitEffects.Select(e => " " + e.id + " " + (e.chance+100) + "%\n").ToArray());
        }
    }
}
