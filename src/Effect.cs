/*
 * The running instance of one configured effect on an actor. The constructor builds one behaviour
 * per parameter set, and Init binds the actor and service locator. Perform starts the clock and
 * the behaviours; Update expires timed effects and drives the behaviours; Finish lowers Count and
 * ends the effect at zero or when forced. Time comes from the day/night clock and reads 0 before
 * Init. The stacking methods return a replacement effect or null, changing this instance's count
 * or timer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Transport;

public class Effect
{
    public bool Initialized { get; private set; }
    public string Id { get { return m_Info.id; } }
    public string BaseId { get { return m_Info.baseId; } }
    public EffectType Type { get { return m_Info.type; } }
    public string Icon { get { return m_Info.icon; } }
    public bool InPanel { get { return m_Info.inPanel; } }
    public bool InPopup { get { return m_Info.inPopup; } }
    public float Duration { get { return m_Info.duration; } }
    EffectStorage Storage { get { return m_Info.Storage; } }
    public float CriticalPercent { get { return m_Info.criticalPercent; } }

    private readonly EffectInfo m_Info;

    protected IActor m_Actor;
    GameServiceLocator m_Locator;
    
    /// <summary>
    /// An empty default handler means raising the event needs no null check.
    /// </summary>
    public event Action<Effect> OnFinish = (a) => {};
    public readonly List<EffectBehaviour> Behaviours = new List<EffectBehaviour>();

    private float Time { get { return Initialized ? m_Locator.DayNightControl.Time : 0; } }
    private float m_StartTime;
    private float CurrentProgress { get { return Time - m_StartTime; } }

    public Effect(EffectInfo info)
    {
        m_Info = info;
        Active = false;
        Count = 1;
        foreach (var param in info.parameters)
        {
            var behaviour = EffectBehaviour.CreateBehaviour(param, Duration);
            Behaviours.Add(behaviour);
        }
    }

    public Effect()
    {
    }

    public void Init(IActor actor, GameServiceLocator locator)
    {
        // Repeated calls are ignored, so each behaviour is initialized only once.
        if (Initialized)
            return;

        if (locator == null)
            throw new ArgumentNullException("locator");
        m_Locator = locator;
        if (actor == null)
            throw new ArgumentNullException("actor");

        m_Actor = actor;

        foreach (var item in Behaviours)
            item.Init(m_Actor);

        Initialized = true;
    }


    public bool Enabled { get; private set; }
    public bool Active { get; private set; }
    public int Count { get; private set; }

    public void Serialize(NetworkWriter writer)
    {
        // Deserialize reads these fields and behaviours back in this same order.
        writer.Write(m_StartTime);
        writer.Write(Enabled);
        writer.Write(Active);
        writer.Write(Count);
        writer.Write(Behaviours.Count);
        foreach (var b in Behaviours)
            EffectBehaviour.SerializeBehaviour(writer, b);
    }

    /// <summary>
    /// Scratch lists that are reused and cleared at the start of each Deserialize.
    /// </summary>
    readonly List<EffectBehaviour> m_DeserializedBehaviours = new List<EffectBehaviour>();
    readonly List<EffectBehaviour> m_UnmergedBehaviours = new List<EffectBehaviour>();

    public void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        m_StartTime = reader.ReadSingle();
        Enabled = reader.ReadBoolean();
        Active = reader.ReadBoolean();
        Count = reader.ReadInt32();
        var count = reader.ReadInt32();
        m_DeserializedBehaviours.Clear();
        for (int i = 0; i < count; i++)
            m_DeserializedBehaviours.Add(EffectBehaviour.DeserializeBehaviour(reader, formatVersion));

        m_UnmergedBehaviours.Clear();
        m_UnmergedBehaviours.AddRange(Behaviours);
        foreach (var beh in m_DeserializedBehaviours)
        {
            // Each received behaviour pairs with the first local behaviour whose TryMerge accepts
            // it. That local one is then removed, so it cannot pair twice.
            var unmerged = m_UnmergedBehaviours.Find(x => x.TryMerge(beh));
            if (unmerged != null)
                m_UnmergedBehaviours.Remove(unmerged);
        }
    }

    public virtual float Percent
    {
        get
        {
            if (Enabled)
            {
                if (Duration > 0f)
                {
                    // The fraction of duration left: start 10, duration 20 and clock 25 give (30 -
                    // 25) / 20 = 0.25.
                    return ((m_StartTime + Duration) - m_Locator.DayNightControl.Time) / Duration;
                }
                return 1f;
            }
            return 0f;
        }
    }

    public bool Flashing
    {
        // criticalPercent is stored as a fraction by the storage, on the same scale as Percent.
        get { return Percent <= CriticalPercent; }
    }

    public string Title
    {
        get
        {
            // Stack effects with Count above one get the count appended, such as " 3".
            return ("Effect:" + BaseId).T().ToUpper() + ((Type == EffectType.Stack && Count > 1) ? " " + Count.ToString() : string.Empty);
        }
    }

    public float TimeLeft
    {
        get
        {
            return (m_StartTime + Duration) - Time;
        }
    }

    public void Perform()
    {
        Enabled = Active = true;
        foreach (var item in Behaviours)
        {
            item.Perform();
        }

        // Untimed effects keep their previous start time.
        if (Duration > 0)
            m_StartTime = Time;
    }

    public void Activate(bool isActive)
    {
        Active = isActive;
        foreach (var item in Behaviours)
        {
            item.Active = isActive;
        }
    }

    public virtual bool Update(float deltaTime)
    {
        // Expiry forces a finish regardless of the remaining count.
        if (Duration > 0f && Time - m_StartTime >= Duration)
        {
            Finish(true);
            return false;
        }
        bool shouldReturn = false;
        foreach (var item in Behaviours)
        {
            if (item.Update(deltaTime))
            {
                shouldReturn = true;
            }
        }
        return shouldReturn;
    }

    public void Finish(bool force = false)
    {
        // Trace for Count 2, not forced, Stack type: Count drops to 1, then to 0, and the base
        // effect is re-added without finishing the behaviours. A SingleCounted effect just returns
        // at 1. Other types with count left do nothing.
        Count--;
        // A dead actor always gets a full finish.
        if (!force && m_Actor.Dead)
            force = true;
        if (!force && Count > 0)
        {
            if (Type == EffectType.Stack || Type == EffectType.SingleCounted)
            {
                if (Type == EffectType.Stack)
                {
                    Count--;
                    m_Actor.CmdAddEffect(BaseId, false);
                }
                return;
            }
        }
        if ((Count <= 0) || force)
        {
            Enabled = Active = false;
            foreach (var item in Behaviours)
            {
                item.Done();
            }
            OnFinish(this);
        }
    }

    public Effect Single()
    {
        return null;
    }

    public Effect Queue()
    {
        Count++;
        return null;
    }

    /// <summary>
    /// Returns null if the storage has no definition for this id.
    /// </summary>
    public Effect Recreate()
    {
        Finish(true);
        return Storage.CreateEffect(Id);
    }

    public Effect Increment()
    {
        if (m_Actor == null)
            Debug.LogError("Can't increment skill effect! actor is null");
        else
            Perform();
        return null;
    }

    public Effect SingleCounted()
    {
        Count++;
        return null;
    }

    public Effect Adding()
    {
        return Storage.CreateEffect(Id);
    }

    public Effect Stack()
    {
        // Next tier is base id plus Count+1, so base "Rage" with Count 1 looks up "Rage2"; Count 0
        // uses the bare base id.
        string newId = BaseId + (Count > 0 ? (Count + 1).ToString() : "");
        if (Storage.Has(newId))
        {
            var nextEffect = Storage.CreateEffect(newId);
            // The new effect takes the raised count before this one is force-finished.
            nextEffect.Count = Count + 1;
            Finish(true);
            return nextEffect;
        }
        
        m_StartTime = Time; // If you override current effect ( without increment ), you should restart time
        return null;
    }

    public override string ToString()
    {
        return string.Format("Id: {0}, BaseId: {1}, Duration: {2}, Progress: {3}", Id, BaseId, Duration, CurrentProgress);
    }
}
