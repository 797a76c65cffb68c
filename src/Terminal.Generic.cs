/*
 * Runs the shared behaviour of usable terminals: a synced state (Active, Broken, Error or
 * NonActive) that picks the emission color and the reaction to a use. A use on the authority
 * stamps a shared block time, sends a perform RPC carrying the current state, and calls the
 * matching AuthPerform* hook. Every receiver then runs the matching VisualPerform* hook. State
 * changes go through a command to the authority and come back through the synced data and the
 * state event. Bubble text runs on coroutines hosted by a JobMaker that is created on first use
 * and destroyed in OnUninit.
 */
#define UNITY_ASSERTIONS
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Transport;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Terminal<TData> : UsableCmdRpc<TData, Transport.TerminalPerformRpc>, ITerminal
    where TData : TerminalData, new()
{
    /// <summary>
    /// Only colliders on these layers can block or accept the line-of-sight ray in CanBeUsedBy.
    /// </summary>
    [SerializeField]
    protected LayerMask m_LayerMask;

    /// <summary>
    /// Read only by CreateInitialData, which copies it into Data; after that the live state is
    /// Data.State.
    /// </summary>
    [Header("Initial state")]
    [SerializeField]
    [Obsolete("Please, use only this for INITIAL state")]
    TerminalState m_State;

    [SerializeField]
    string TerminalNameKey;

    /// <summary>
    /// Message id lists for each state. Start replaces an empty list with a single DefaultMessage
    /// and fills blank entries, so index 0 exists once Start has run.
    /// </summary>
    [Header("Message properties")]
    [SerializeField]
    protected string[] m_Broken;

    [SerializeField]
    protected string[] m_Error;

    [SerializeField]
    protected string[] m_NonActive;

    [SerializeField]
    protected string[] dmz;

    [SerializeField]
    string m_Popup;

    [SerializeField]
    [Space]
    bool IsTerminalBeepSounds;

    /// <summary>
    /// Awake gathers the renderer's material instances that carry this name; SetColor tints only
    /// those. If the name is empty, no state color is applied.
    /// </summary>
    [SerializeField]
    [Space(10)]
    string m_MaterialName;

    Sound m_Sound;

    Renderer m_Renderer;

    List<Material> m_Materials;

    /// <summary>
    /// Seconds a terminal stays unusable after a use, compared against both the shared clock and
    /// the local clock in IsBlocked.
    /// </summary>
    [SerializeField]
    protected float m_BlockTime = 2;

    [SerializeField]
    bool m_ShowPopup = true;

    BrandNewUI.TerminalHintCreator m_HintCreator;

    /// <summary>
    /// Starts at 0, so the local check also blocks use during the first m_BlockTime seconds of
    /// play.
    /// </summary>
    float m_LocalLastBlockTime;

    /// <summary>
    /// The empty default handler lets AuthSetState and OnStateChangesInData raise the event with no
    /// null check.
    /// </summary>
    public event Action<TerminalState> StateChangedInTerminal = (TerminalState a) => { };

    /// <summary>
    /// Null hides the popup. Either the local inspector switch or the synced Data.DisablePopup flag
    /// can turn it off.
    /// </summary>
    public virtual string Popup
    {
        get
        {
            if(m_ShowPopup && !Data.DisablePopup)
                return m_Popup;
            return null;
        }
    }

    protected const string DefaultMessage = "Debug:Empty";

    /// <summary>
    /// Looks up the Sound component and caches it on first access.
    /// </summary>
    protected Sound Sound
    {
        get
        {
            if (m_Sound == null)
                return m_Sound = GetComponent<Sound>();
            return m_Sound;
        }
    }

    BrandNewUI.TerminalHintCreator HintCreator
    {
        get
        {
            if (m_HintCreator == null)
            {
                m_HintCreator = GetComponent<BrandNewUI.TerminalHintCreator>();
            }
            return m_HintCreator;
        }
    }

    public TerminalState State { get { return Data.State; } }

    /// <summary>
    /// Reapplies the emission color whenever new data arrives, so non-authority copies follow the
    /// synced state.
    /// </summary>
    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        SetStateColor();
    }

    public override string DebugInfo
    {
        get
        {
            return base.DebugInfo + "\nState: " + Data.State;
        }
    }

    /// <summary>
    /// Seeds the synced state from the inspector's initial value.
    /// </summary>
    public override void CreateInitialData()
    {
        base.CreateInitialData();
        Data.State = m_State;
    }

    /// <summary>
    /// Asks the authority to change state; ReceiveSetStateCmd applies it there through
    /// AuthSetState.
    /// </summary>
    public void SendSetStateCmd(TerminalState state)
    {
        this.SendCommand<TerminalSetStateCmd>(new TerminalSetStateCmd { State = state });
    }

    void ReceiveSetStateCmd(TerminalSetStateCmd setStateCmd)
    {
        AuthSetState(setStateCmd.State);
    }

    /// <summary>
    /// The order matters. Data is written before the event fires, so listeners read the new State;
    /// SetDirty queues replication; the local color is updated last. Without authority the call
    /// only logs an error.
    /// </summary>
    public void AuthSetState(TerminalState state)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't modify terminal " + gameObject.name + ":" + UID + " without authority!");
            return;
        }

        Data.State = state;
        StateChangedInTerminal(Data.State);
        SetDirty();
        
        SetStateColor();
    }

    void LocalBlock()
    {
        m_LocalLastBlockTime = Time.time;
    }

    /// <summary>
    /// Stamps the block on the day/night clock inside the synced data, so every copy sees the
    /// terminal as blocked, not just the player who used it.
    /// </summary>
    void AuthBlock()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't block terminal without authority!");
            return;
        }

        Data.LastSharedBlockTime = Locator.ObjectCreator.DayNightControl.Time;
        SetDirty();
    }

    /// <summary>
    /// Blocked if either clock is still within m_BlockTime. With m_BlockTime 2, a local use at
    /// Time.time 10 blocks until 12. A shared stamp at day time 300 blocks until 302.
    /// </summary>
    bool IsBlocked()
    {
        float sharedDeltaTime = Locator.ObjectCreator.DayNightControl.Time - Data.LastSharedBlockTime;
        float localDeltaTime = Time.time - m_LocalLastBlockTime;

        return sharedDeltaTime < m_BlockTime || localDeltaTime < m_BlockTime;
    }

    protected override void Awake()
    {
        base.Awake();

        // Without a material name or a Renderer, m_Materials stays null and SetColor does nothing.
        if (m_MaterialName == "" || m_MaterialName == null) return;
        m_Renderer = GetComponent<Renderer>();
        if (m_Renderer == null) return;

        m_Materials = new List<Material>();

        // Reading Renderer.materials yields per-renderer instances named with the " (Instance)"
        // suffix, so the match adds that suffix.
        foreach (var item in m_Renderer.materials) {
            if (item.name == m_MaterialName + " (Instance)")
            {
                m_Materials.Add(item);
            }
        }
    }

    protected virtual void Start()
    {
        // Normalizes all four message lists before any bubble or window reads them.
        CheckMessages(ref dmz);
        CheckMessages(ref m_Error);
        CheckMessages(ref m_NonActive);
        CheckMessages(ref m_Broken);

        if (string.IsNullOrEmpty(m_Popup))
            m_Popup = DefaultMessage;

        SetStateColor();
    }

    /// <summary>
    /// Editor validation: adds a Sound component when one is missing, because the Sound property
    /// and the beep hooks rely on it.
    /// </summary>
    void OnValidate()
    {
        if (GetComponent<Sound>() == null)
        {
            Debug.LogError("Missing 'Sound' component on " + gameObject.name + ". Fixing.");
            gameObject.AddComponent<Sound>();
        }
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        // Wires the command and RPC handlers on the network identity. Until OnInit runs, state
        // commands and perform RPCs have no receiver here.
        Identity.RegisterCommandHandler<Transport.TerminalSetStateCmd>(ReceiveSetStateCmd);
        Identity.RegisterRPCHandler<Transport.TerminalPerformRpc>(ReceivePerformRpc);
        Identity.RegisterCommandHandler<Transport.TerminalDisablePopupCmd>(ReceiveDisablePopupCmd);

        // Forwards replicated state changes to StateChangedInTerminal. OnUninit removes this
        // subscription.
        Data.StateChangedInData += OnStateChangesInData;

        SetStateColor();
    }

    void OnStateChangesInData(TerminalState state)
    {
        StateChangedInTerminal(state);
    }

    /// <summary>
    /// An empty array is replaced by a one-element array, which is why the parameter is passed by
    /// ref. Otherwise null or empty entries are overwritten in place with DefaultMessage.
    /// </summary>
    void CheckMessages(ref string[] p_Strings)
    {
        if (p_Strings.Length == 0)
        {
            p_Strings = new string[1];
            p_Strings[0] = DefaultMessage;
            return;
        }

        for (int i = 0; i < p_Strings.Length; ++i)
        {
            if (string.IsNullOrEmpty(p_Strings[i]))
                p_Strings[i] = DefaultMessage;
        }
    }

    /// <summary>
    /// Starts the local block only after the base use succeeds, so a failed use leaves the terminal
    /// available.
    /// </summary>
    public override bool Use(Player sender)
    {
        if (!base.Use(sender))
            return false;

        LocalBlock();

        return true;
    }

    /// <summary>
    /// Terminals refuse item use by default; a subclass opts in by overriding.
    /// </summary>
    public override bool CanBeUsedWithItemBy(Player sender, Item item)
    {
        return false;
    }

    /// <summary>
    /// Authority-side use handling. The block is stamped first, then the RPC is sent, then the
    /// state hook runs.
    /// </summary>
    public override void AuthPerform(KeyValueStorage.UID sender)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Cannot perform without authority!");
            return;
        }

        base.AuthPerform(sender);

        AuthBlock();

        // The RPC captures State before the AuthPerform* hook runs. If a hook changes the state
        // (TerminalDoor goes NonActive), receivers still play the visuals for the state that was
        // used.
        TerminalPerformRpc rpc = new TerminalPerformRpc
        {
            State = State,
            Sender = sender
        };

        this.SendRpc(rpc, writeAuthorityOwner: true);

        switch (State)
        {
            case TerminalState.Active:
                AuthPerformActive(rpc.Sender);
                break;
            case TerminalState.Broken:
                AuthPerformBroken(rpc.Sender);
                break;
            case TerminalState.Error:
                AuthPerformError(rpc.Sender);
                break;
            case TerminalState.NonActive:
                AuthPerformNonActive(rpc.Sender);
                break;
        }
    }

    /// <summary>
    /// Exceptions from one visual hook are logged with the object name and state, so a failing
    /// subclass does not break the RPC handling.
    /// </summary>
    protected override void ReceivePerformRpc(Transport.TerminalPerformRpc rpc)
    {
        try
        {
            switch (rpc.State)
            {
                case TerminalState.Active:
                    VisualPerformActive(rpc.Sender);
                    break;
                case TerminalState.Broken:
                    VisualPerformBroken(rpc.Sender);
                    break;
                case TerminalState.Error:
                    VisualPerformError(rpc.Sender);
                    break;
                case TerminalState.NonActive:
                    VisualPerformNonActive(rpc.Sender);
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("{0} VisualPerform{1}: {2}", name, rpc.State, e.ToString());
        }
    }

    protected virtual void AuthPerformBroken(KeyValueStorage.UID sender)
    {
    }

    /// <summary>
    /// Beeps are optional through IsTerminalBeepSounds. Error uses its own clip, while Active and
    /// NonActive share the action clip.
    /// </summary>
    protected virtual void AuthPerformError(KeyValueStorage.UID sender)
    {
        if (IsTerminalBeepSounds)
            Sound.CmdPlay("TerminalError", 10, true);
    }

    protected virtual void AuthPerformNonActive(KeyValueStorage.UID sender)
    {
        if (IsTerminalBeepSounds)
            Sound.CmdPlay("TerminalAction", 10, true);
    }

    protected virtual void AuthPerformActive(KeyValueStorage.UID sender)
    {
        if (IsTerminalBeepSounds)
            Sound.CmdPlay("TerminalAction", 10, true);
    }

    protected virtual void VisualPerformBroken(KeyValueStorage.UID sender)
    {
    }

    protected virtual void VisualPerformError(KeyValueStorage.UID sender)
    {
    }

    protected virtual void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
    }

    protected virtual void VisualPerformActive(KeyValueStorage.UID sender)
    {
    }

    /// <summary>
    /// Maps each state to a fixed emission color; Broken turns the screen black.
    /// </summary>
    void SetStateColor()
    {
        switch (State)
        {
            case TerminalState.Active:
                SetColor(new Color(0.03529412f, 0.35686275f, 0.03529412f, 1f));
                break;
            case TerminalState.Broken:
                SetColor(Color.black);
                break;
            case TerminalState.Error:
                SetColor(new Color(0.35686275f, 0.03529412f, 0.03529412f, 1f));
                break;
            case TerminalState.NonActive:
                SetColor(new Color(0.35686275f, 0.34509805f, 0.03529412f, 1f));
                break;
        }
    }

    void SetColor(Color p_Color)
    {
        if (m_Materials == null)
            return;

        foreach (var item in m_Materials)
        {
            item.SetColor("_EmissionColor", p_Color);
        }
    }

    /// <summary>
    /// Usable only if the base checks pass, the terminal is not blocked, and a ray from 1.8 units
    /// above the sender's feet toward the terminal's pivot first hits this terminal or the sender
    /// within usableDistance.
    /// </summary>
    public override bool CanBeUsedBy(Player sender)
    {
        if (!base.CanBeUsedBy(sender))
            return false;
        if (IsBlocked())
            return false;

        var point = sender.transform.position + new Vector3(0, 1.8f, 0);
        var finishPoint = gameObject.transform.position;

        // Dividing by the distance turns the offset into a unit direction for the Ray.
        var dir = (finishPoint - point) / Vector3.Distance(point, finishPoint);
        var ray = new Ray(point, dir);

        RaycastHit hit = new RaycastHit();

        if (!Physics.Raycast(ray, out hit, usableDistance, m_LayerMask, QueryTriggerInteraction.Ignore))
            return false;

        // Climbs from the hit collider toward the root. Reaching this terminal or the sender
        // accepts the hit; running past the root (null) means something else is in the way.
        Transform tr = hit.collider.transform;
        while (tr != sender.transform && tr != transform)
        {
            if (tr == null)
                return false;

            tr = tr.parent;
        }

        return true;
    }

    public void DisablePopup()
    {
        this.SendCommand<TerminalDisablePopupCmd>(new TerminalDisablePopupCmd());
    }

    /// <summary>
    /// Sets the shared flag read by Popup and marks the data dirty so every copy hides the popup.
    /// </summary>
    void ReceiveDisablePopupCmd(TerminalDisablePopupCmd cmd)
    {
        Data.DisablePopup = true;
        SetDirty();
    }

    public void TextQuestItemWindow(string p_ID, Sprite p_Sprite)
    {
    }

    public void LoopBubble(string p_ID, float lifeTime = -1f)
    {
        LoopBubbles(new string[] { p_ID }, lifeTime);
    }

    /// <summary>
    /// Each call starts a new coroutine and overwrites the stored handle, so StopBubbles only stops
    /// the most recent sequence.
    /// </summary>
    public void LoopBubbles(string[] p_IDs, float lifeTime = -1f)
    {
        m_BubblesCoroutine = StartCoroutine(LoopBubblesCoroutine(p_IDs, lifeTime));
    }

    /// <summary>
    /// Stops the latest bubble sequence, if one was started.
    /// </summary>
    protected void StopBubbles()
    {
        if (m_BubblesCoroutine != null)
        {
            StopCoroutine(m_BubblesCoroutine);
        }
    }

    IEnumerator LoopBubblesCoroutine(string[] p_IDs, float lifeTime = -1f)
    {
        // A frame first: bubbles replayed from an object's first data come before the UI gives it its hint creator.
        yield return null;
        for (int i = 0; i < p_IDs.Length; ++i)
        {
            string bubbleText = p_IDs[i].T();

            // -1 means use the default m_LifeTime. The gap between bubbles below is always
            // m_LifeTime, whatever lifeTime is passed.
            if (lifeTime == -1f)
                HintCreator.ShowPopup(bubbleText.ToUpper(), m_LifeTime);
            else
                HintCreator.ShowPopup(bubbleText.ToUpper(), lifeTime);

            // Subtitles get the translated text without upper-casing, labelled with
            // TerminalNameKey.
            if (ShowSubtitlesForDialog && SubtitlesArea != null && SubtitlesArea.LocalPlayer != null)
            {
                SubtitlesArea.LocalPlayer.SendCommand<ShowSubtitlesCmd>(new ShowSubtitlesCmd
                {
                    Name = TerminalNameKey,
                    Text = bubbleText,
                    Time = m_LifeTime});
            }

            yield return new WaitForSeconds(m_LifeTime);
        }
    }

    Coroutine m_BubblesCoroutine;

    JobMaker _ownJobMaker;

    /// <summary>
    /// Hides MonoBehaviour.StartCoroutine so coroutines run on a JobMaker that is created lazily
    /// with this object's name as owner.
    /// </summary>
    protected new Coroutine StartCoroutine(IEnumerator routine)
    {
        if (_ownJobMaker == null)
            _ownJobMaker = JobMaker.CreateJobMakerWithOwner(gameObject.name);

        return _ownJobMaker.StartCoroutine(routine);
    }

    /// <summary>
    /// Stops the routine on both the JobMaker and this behaviour, because it may have been started
    /// on either.
    /// </summary>
    protected new void StopCoroutine(Coroutine routine)
    {
        if (_ownJobMaker != null)
            _ownJobMaker.StopCoroutine(routine);

        base.StopCoroutine(routine);
    }

    protected new void StopCoroutine(IEnumerator routine)
    {
        if (_ownJobMaker != null)
            _ownJobMaker.StopCoroutine(routine);

        base.StopCoroutine(routine);
    }

    protected new void StopAllCoroutines()
    {
        if (_ownJobMaker != null)
            _ownJobMaker.StopAllCoroutines();

        base.StopAllCoroutines();
    }

    /// <summary>
    /// Undoes OnInit's subscription, stops every coroutine on both hosts, then destroys the
    /// JobMaker.
    /// </summary>
    public override void OnUninit()
    {
        base.OnUninit();

        Data.StateChangedInData -= OnStateChangesInData;
        StopAllCoroutines();

        if(_ownJobMaker != null)
            Destroy(_ownJobMaker);
    }

    protected virtual void OnDrawGizmosSelected()
    {
    }
}
