/*
 * Counts days from the moment a hub is turned on, up to a maximum, on top of DayNightControl's day
 * clock. The authority subscribes to DayCounted and increments the shared count while the counter
 * is active and below m_MaxDay; reaching the limit deactivates it and raises TimeUp. Other peers
 * learn of changes through deserialization and raise the same events by comparing against values
 * saved just before it. The shared data also records which players have visited the hub.
 */
using System;
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using UnityEngine.Serialization;


public sealed class HubDayCounterData : NetDataAuto
{
    public List<UID> IsHubVisited = new List<UID>();
    /// <summary>
    /// -1 until CreateInitialData sets it to 0.
    /// </summary>
    public int DayCount = -1;

    /// <summary>
    /// Each wrapper pairs a field's setter and getter with a name and is returned by GetWrappers.
    /// IsHubVisited UIDs are read and written as packed unsigned integers.
    /// </summary>
    private readonly List<IWrapper> m_Wrappers;

    protected override List<IWrapper> GetWrappers()
    {
        return m_Wrappers;
    }

    public bool Active;

    public HubDayCounterData()
    {
        this.m_Wrappers = new List<IWrapper>
        {
            new BoolWrapper(a => this.Active = a, () => this.Active, "Active"),
            new IntWrapper(d => this.DayCount = d, () => this.DayCount, "DayCount"),
            new ListWrapper<UID>(v => this.IsHubVisited = v, () => this.IsHubVisited , "IsHubVisited", 
                r => (UID)r.ReadPackedUInt32(),
                (w, uid) => w.WritePackedUInt32((UInt32)uid))
        };
    }

    public override NetDataType DataType
    {
        get { return NetDataType.HubDayCounter; }
    }
}

[RequireComponent(typeof(DayNightControl))]
public class HubDayCounter : NetBehaviour<HubDayCounterData>
{
    [SerializeField, FormerlySerializedAs("maxDay"), Range(1, 100)]
    private int m_MaxDay = 33;

    private DayNightControl m_DayNightContorl;

    private int m_LastDayCount = -1;
    private bool m_LastActive;

    public event Action<int> DayCountChanged = a => { };
    public event Action TimeUp = () => { };

    public bool Active
    {
        get { return Data.Active; }
    }

    public bool Alive
    {
        // Becomes false once the count reaches m_MaxDay; with 33, counts 0 to 32 are alive.
        get { return (Data.DayCount < m_MaxDay); }
    }

    public int DayCount
    {
        get { return Data.DayCount; }
    }

    public bool IsHubVisitedBy(UID playerUID)
    {
        return Data.IsHubVisited.Contains(playerUID);
    }

    public int MaxDays
    {
        get { return m_MaxDay; }
    }

    private DayNightControl DayNightContorl
    {
        get { return (m_DayNightContorl ?? (m_DayNightContorl = GetComponent<DayNightControl>())); }
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        // Both commands are routed to the Auth methods.
        Identity.RegisterCommandHandler<HubTurnOnCmd>(cmd => AuthTurnOn());
        Identity.RegisterCommandHandler<HubSetVisitedCmd>(cmd => AuthSetVisited(cmd.PlayerUID));
    }

    public override void OnAuthority(bool hasAuthority)
    {
        base.OnAuthority(hasAuthority);

        // Only the authority counts days, so the increment handler follows the authority flag;
        // OnDisable also detaches it.
        if (hasAuthority)
        {
            DayNightContorl.DayCounted += AuthIncrementDayCount;
        }
        else
        {
            DayNightContorl.DayCounted -= AuthIncrementDayCount;
        }
    }

    private void OnDisable()
    {
        DayNightContorl.DayCounted -= AuthIncrementDayCount;
    }

    public override void CreateInitialData()
    {
        base.CreateInitialData();

        Data.Active = false;
        Data.DayCount = 0;
    }

    public float DayPercent()
    {
        return Data.DayCount / m_MaxDay;
    }

    public string DayCountText()
    {
        return Data.DayCount.ToString() + "/" + m_MaxDay.ToString();
    }

    protected override void PreDeserialize()
    {
        base.PreDeserialize();

        // Snapshots the current values before new data overwrites them, so PostDeserialize can
        // compare against them.
        m_LastDayCount = DayCount;
        m_LastActive = Active;
    }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();

        // Events fire while the counter is active, or on the update that switched it off, so peers
        // still see the final count and TimeUp when the limit deactivates it.
        if (Active || (!Active && Active != m_LastActive))
        {
            if (DayCount != m_LastDayCount)
            {
                DayCountChanged(DayCount);

                if (!Alive)
                {
                    TimeUp();
                }
            }
        }
    }

    public void CmdReset()
    {
        SendCommand(new HubTurnOnCmd());
    }

    private void AuthTurnOn()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to turn on cunter without authority");
            return;
        }

        // Restarts from zero even if the counter is already running or has expired.
        Data.DayCount = 0;
        Data.Active = true;

        DayCountChanged(DayCount);
        SetDirty();
    }

    private void AuthSetVisited(UID playerUID)
    {
        // Each player is recorded only once.
        if (Data.IsHubVisited.Contains(playerUID))
            return;

        Data.IsHubVisited.Add(playerUID);
        SetDirty();
    }

    private void AuthIncrementDayCount(int a)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to increment day count without authority");
            return;
        }

        // Days pass uncounted until the hub is turned on, and again after it has expired.
        if (!Active)
        {
            return;
        }

        if (!Alive)
        {
            return;
        }

        // With m_MaxDay 33, going from 32 to 33 makes Alive false, so the counter switches off and
        // TimeUp fires before DayCountChanged reports 33.
        ++Data.DayCount;

        if (!Alive)
        {
            Data.Active = false;
            TimeUp();
        }

        DayCountChanged(DayCount);
        SetDirty();
    }

    public int DebugChangeMaxDays( int newMaxDays )
    {
        if ( !HasAuthority )
        {
            return -1;
        }

        // Clamped to the same 1–100 range as the inspector attribute. Only this instance's field
        // changes, because the limit is not one of the wrapped data fields.
        m_MaxDay = Mathf.Clamp( newMaxDays, 1, 100 );

        return MaxDays;
    }
}
