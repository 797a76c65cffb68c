/*
 * Runs a networked day/night clock. The authority advances the shared Time value every frame, and
 * every peer derives the cycle time, day count, phase and world clock from that value.
 * UpdateEvents detects phase and day changes and raises PhaseEvent and DayCounted; the authority
 * calls it after each time change, and other peers call it after each deserialization. Separately,
 * on every peer each frame, UpdateWorldTime reacts to the world hour (weather, a one-off scream,
 * the cold effect), and registered callbacks receive the current cycle time. A per-player
 * survived-days table also lives in the shared data and is written only through a command.
 */
using System;
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using UnityEngine.Serialization;
using NewNetMsg;

public class DayNightControl : NetBehaviour<DayNightData>
{
    /// <summary>
    /// Real seconds per full cycle. Together with m_HoursPerDay it sets OneHour, which is 120 / 24
    /// = 5 seconds with the defaults.
    /// </summary>
    [SerializeField, FormerlySerializedAs("dayCycleLength ")]
    private float m_DayCycleLength = 120f;

    [Header("Time settings"), SerializeField, FormerlySerializedAs("hoursPerDay ")]
    private float m_HoursPerDay = 24f;

    /// <summary>
    /// World hour shown at cycle time zero. Phase start hours and the world clock are shifted by
    /// it, so with 3 the cycle begins at 03:00.
    /// </summary>
    [SerializeField, FormerlySerializedAs("dawnTimeOffset")]
    private float m_DawnHourOffset = 3f;

    /// <summary>
    /// Phase hours are world-clock hours, converted to cycle seconds in GetPhaseStartTime. They
    /// must ascend Dawn, Day, Dusk, Night for CurrentPhase to choose correctly.
    /// </summary>
    [Header("Phase start time in hours"), SerializeField, FormerlySerializedAs("dawnTime")]
    private float m_DawnHour = 6f;

    [SerializeField, FormerlySerializedAs("dayTime")]
    private float m_DayHour = 11f;

    [SerializeField, FormerlySerializedAs("duskTime")]
    private float m_DuskHour = 17f;

    [SerializeField, FormerlySerializedAs("nightTime")]
    private float m_NightHour = 23f;

    /// <summary>
    /// Compared for equality with the integer WorldTimeHour, so only whole-number values can ever
    /// match.
    /// </summary>
    [Header("Night cold start/end"), SerializeField, FormerlySerializedAs("startCold")]
    private float m_StartCold = 10f;

    [SerializeField, FormerlySerializedAs("endCold")]
    private float m_EndCold = 6f;

    /// <summary>
    /// True while the cold effect is in force. It makes the add and remove commands go out once per
    /// crossing rather than on every frame of the matching hour.
    /// </summary>
    private bool m_ColdActivated;
    private string nightEffectId = "NightCold";
    /// <summary>
    /// Set after the scream has played and never cleared, so it plays at most once per instance.
    /// </summary>
    private bool m_NightScream;

    private HubDayCounter m_HubCounter;

    /// <summary>
    /// -1 differs from any real count, so the first UpdateEvents always raises DayCounted.
    /// </summary>
    int m_LastLocalDayCount = -1;

    public event Action<int> DayCounted = a => { };

    public event Action<DayPhase> PhaseEvent = a => { };

    /// <summary>
    /// Starts at the enum's default value, so the first UpdateEvents raises PhaseEvent only if the
    /// current phase differs from it.
    /// </summary>
    DayPhase m_LastLocalPhase;

    /// <summary>
    /// Invoked on every frame by CallCallbacks; duplicates are refused on registration.
    /// </summary>
    private List<Action<float>> m_CallbacksToStart = new List<Action<float>>();

    public override string DebugInfo
    {
        get
        {
            return base.DebugInfo + "\n" +
                   $"Time: {Data.Time}\n" +
                   $"Phase: {CurrentPhase}\n" +
                   $"Day count: {DayCount}\n" +
                   $"Current cycle time: {CurrentCycleTime}\n" +
                   $"World time: {WorldTimeHour}:{WorldTimeMinute}";
        }
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        // Lets peers send SetSurvivedDaysCmd, which SetSurvivedDaysHandler applies to the shared
        // data.
        Identity.RegisterCommandHandler<SetSurvivedDaysCmd>(SetSurvivedDaysHandler);
    }

    public WeatherController WeatherController
    {
        get { return Locator.WeatherController; }
    }

    public HubDayCounter HubCounter
    {
        // Looks up the sibling component once and caches it for later calls.
        get { return m_HubCounter != null ? m_HubCounter : m_HubCounter = GetComponent<HubDayCounter>(); }
    }

    /// <summary>
    /// How many real world seconds the world goes through a day.
    /// </summary>
    public float DayCycleLength
    {
        get { return m_DayCycleLength; }
    }

    /// <summary>
    /// How many world hours in one day.
    /// </summary>
    public float HoursPerDay
    {
        get { return m_HoursPerDay; }
    }

    public float Time
    {
        get { return Data.Time; }
    }

    public int DayCount
    {
        // Ceiling of elapsed time over cycle length. With the defaults, Time 0 gives 0, any Time
        // in (0, 120] gives 1, and (120, 240] gives 2, so the count moves just after each cycle
        // boundary.
        get { return Mathf.CeilToInt(Time / DayCycleLength); }
    }

    public DayPhase CurrentPhase
    {
        get
        {
            // Compares cycle seconds with the phase starts in ascending order. With the defaults
            // Dawn starts at 15, Day at 40, Dusk at 70 and Night at 100, so 0–15 and 100–120 both
            // count as Night.
            if (CurrentCycleTime < GetPhaseStartTime(DayPhase.Dawn))
                return DayPhase.Night;
            if (CurrentCycleTime < GetPhaseStartTime(DayPhase.Day))
                return DayPhase.Dawn;
            if (CurrentCycleTime < GetPhaseStartTime(DayPhase.Dusk))
                return DayPhase.Day;
            if (CurrentCycleTime < GetPhaseStartTime(DayPhase.Night))
                return DayPhase.Dusk;
            return DayPhase.Night;
        }
    }

    public float CurrentCycleTime
    {
        // Wraps the total elapsed time into the range [0, m_DayCycleLength).
        get { return Data.Time % m_DayCycleLength; }
    }

    public int WorldTimeHour
    {
        // Rounds up to the next hour, adds the offset and wraps to the day. Cycle 12 s gives
        // ceil(2.4) + 3 = 6, cycle 0 gives 3, and cycle 117 gives (24 + 3) % 24 = 3.
        get { return (int) ((Mathf.Ceil(CurrentCycleTime / OneHour) + m_DawnHourOffset) % m_HoursPerDay); }
    }

    public int WorldTimeHourGlobal
    {
        // Same hour count taken over total elapsed time without wrapping, so it keeps rising
        // across days; this is the value the weather update receives.
        get { return (int) (Mathf.Ceil(Data.Time / OneHour) + m_DawnHourOffset); }
    }

    public int WorldTimeMinute
    {
        get
        {
            // Takes the fractional part of the hour and floors it to a multiple of five minutes.
            // Cycle 12 s is 2.4 hours, 0.4 * 60 = 24, and 24 minus 24 % 5 gives 20.
            var rt = CurrentCycleTime / OneHour;
            var c = (((rt) - (int) rt) * 60f);
            return ((int) (c - (c % 5)));
        }
    }

    /// <summary>
    /// Scaled on hours. One hour is equal real seconds.
    /// </summary>
    private float OneHour
    {
        get { return m_DayCycleLength / m_HoursPerDay; }
    }

    /// <summary>
    /// Returns start of phase for current cycle. Scaled on hours.
    /// </summary>
    public float GetPhaseStartTime(DayPhase phase)
    {
        // Subtracting the offset turns a world hour into seconds from cycle start; Night at hour
        // 23 becomes (23 − 3) * 5 = 100 s with the defaults. Any other phase value starts at 0.
        switch (phase)
        {
            case DayPhase.Dawn:
                return (this.m_DawnHour - this.m_DawnHourOffset) * this.OneHour;
            case DayPhase.Day:
                return (this.m_DayHour - this.m_DawnHourOffset) * this.OneHour;
            case DayPhase.Dusk:
                return (this.m_DuskHour - this.m_DawnHourOffset) * this.OneHour;
            case DayPhase.Night:
                return (this.m_NightHour - this.m_DawnHourOffset) * this.OneHour;
            default:
                return 0;
        }
    }

    private void Start()
    {
        // Clears the skybox material and evaluates the world-hour reactions once before the first
        // update.
        RenderSettings.skybox = null;
        UpdateWorldTime();
    }

    public override void OnUpdate()
    {
        // Only the authority advances the clock; other peers get Data.Time through
        // deserialization.
        if (HasAuthority)
        {
            AuthorityUpdate();
        }

        // Runs on every peer each frame, whether or not it has authority.
        UpdateWorldTime();
        CallCallbacks();
    }

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        Data.Time = 0;
    }

    private void AuthorityUpdate()
    {
        // Accumulates this peer's frame time, then calls SetDirty before checking for phase or day
        // changes.
        Data.Time += UnityEngine.Time.deltaTime;
        SetDirty("Time update");

        UpdateEvents();
    }

    public void AuthSetTime(float time)
    {
        // Ignored on peers without authority. Otherwise it jumps the clock and raises any
        // resulting phase or day change immediately.
        if (HasAuthority == false)
            return;
        Data.Time = time;
        SetDirty("AuthSetTime");

        UpdateEvents();
    }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();

        // Non-authority peers detect phase and day changes here, once a new Time has been applied.
        UpdateEvents();
    }

    private void UpdateEvents()
    {
        // The phase is handled before the day count, so PhaseEvent subscribers see the new phase
        // before DayCounted fires for the same jump.
        if (CurrentPhase != m_LastLocalPhase)
        {
            UpdatePhase();
            m_LastLocalPhase = CurrentPhase;
        }

        if (DayCount != m_LastLocalDayCount)
        {
            // The stored count is updated before handlers run, so a handler that re-enters
            // UpdateEvents does not raise the same day twice.
            m_LastLocalDayCount = DayCount;
            UpdateDayCount();
        }
    }

    private void UpdateWorldTime()
    {
        // Weather changes only after the third day. While the world hour is a multiple of
        // ChangeWeatherFrequency, the update is called on every frame of that hour.
        if (DayCount > 3)
        {
            if (WorldTimeHour % WeatherController.ChangeWeatherFrequency == 0)
                WeatherController.UpdateWeather(WorldTimeHourGlobal);
        }

        // With the defaults, hour 3 of day 1 occurs while cycle time is above 115 s, where
        // ceil(cycle / 5) reaches 24 and wraps; cycle time 0 falls in day 0.
        if (!m_NightScream && DayCount == 1 && WorldTimeHour == 3)
        {
            var data = Sound.CreateCmdPlay("NightScream", 10.0f, true, false);
            Locator.ObjectCreator.DirectorReplica.BroadcastPlayerCmd(data);
            m_NightScream = true;
        }

        // Cold turns on when the hour reaches m_StartCold and off when it reaches m_EndCold, and
        // the flag allows each broadcast only once per crossing.
        if (WorldTimeHour == m_StartCold && m_ColdActivated == false)
        {
            m_ColdActivated = true;
            var data = new ActorAddEffectCmd
            {
                EffectId = nightEffectId
            };
            Locator.ObjectCreator.DirectorReplica.BroadcastPlayerCmd(data);
        }

        if (WorldTimeHour == m_EndCold && m_ColdActivated == true)
        {
            m_ColdActivated = false;
            var data = new ActorRemoveEffectCmd
            {
                EffectId = nightEffectId
            };
            Locator.ObjectCreator.DirectorReplica.BroadcastPlayerCmd(data);
        }
    }

    private void UpdateDayCount()
    {
        // Only the authority reports the count for achievements and notifies the quest system, so
        // these happen once rather than on every peer.
        if (HasAuthority)
        {
            Broadcast(new AchievCounterUpdatedCmd
            {
                AchievType = AchievementType.DAYS,
                UpdateType = AchievementUpdateType.Replace,
                Counter = DayCount
            });

            Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("NewDay"));
        }

        // Every peer raises DayCounted. An exception from a subscriber ends that invocation but is
        // logged instead of escaping into the frame update.
        try
        {
            DayCounted(DayCount);
        }
        catch (Exception e)
        {
            Debug.LogError("Handled Exeption: \"DayCounted\", " + e.Message);
        }
    }

    private void UpdatePhase()
    {
        // Any phase change picks new background music; entering Night also broadcasts a thought
        // command.
        BackgroundMusic.Instance.SetRandomMusic();

        var phase = CurrentPhase;
        if (phase == DayPhase.Night)
        {
            Locator.ObjectCreator.DirectorReplica.BroadcastPlayerCmd(new ThinkCmdMsg {ThinkId = "FirstNight"});
        }

        PhaseEvent(CurrentPhase);
    }

    /// <summary>
    /// Registers a callback that should be executed at the same time during day cycles
    /// </summary>
    /// <param name="callback">callback that is executed</param>
    /// <param name="ccTime">
    /// time after which callback is executed. If uint.MaxValue, current CurrentCycleTime by default
    /// </param>
    /// <returns>the actual time after which the callback will be executed</returns>
    public uint RegisterCallbackToCallAtTheSameDaytime(Action<float> callback, uint ccTime = uint.MaxValue)
    {
        // A duplicate is logged and not added, but ccTime is still returned as passed.
        if (m_CallbacksToStart.Contains(callback))
        {
            Debug.LogError("callback already registered");
        }
        else
        {
            // uint.MaxValue means unspecified and is replaced by the current cycle time truncated
            // to whole seconds.
            if (ccTime == uint.MaxValue)
            {
                ccTime = (uint) CurrentCycleTime;
            }

            m_CallbacksToStart.Add(callback);
        }

        return ccTime;
    }

    private void CallCallbacks()
    {
        // Iterates backwards so a callback can remove itself during the loop without another
        // callback being skipped.
        for (int i = m_CallbacksToStart.Count - 1; i >= 0; --i)
        {
            m_CallbacksToStart[i](CurrentCycleTime);
        }
    }

    public void RemoveCallback(Action<float> callback)
    {
        if (m_CallbacksToStart.Contains(callback))
        {
            m_CallbacksToStart.Remove(callback);
        }
        else
        {
            Debug.Log("Callback isn't registered");
        }
    }

    private void SetSurvivedDaysHandler(SetSurvivedDaysCmd cmd)
    {
        // Adds or overwrites the player's entry, then calls SetDirty.
        Data.SurvivedDays[cmd.PlayerUID] = cmd.DaysSurvived;
        SetDirty("SetSurvivedDays");
    }

    public void SetSurvivedDaysCmd(UID playerUID, int days)
    {
        SendCommand(new SetSurvivedDaysCmd {PlayerUID = playerUID, DaysSurvived = days});
    }

    public int GetSurvivedDays(UID playerUID)
    {
        // Players with no entry count as having survived one day.
        int days = 1;
        if (Data.SurvivedDays.ContainsKey(playerUID))
        {
            days = Data.SurvivedDays[playerUID];
        }

        return days;
    }
}
