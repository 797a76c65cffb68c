/*
 * Runs a networked terminal as a state machine whose current state is chosen by the ID string
 * stored in Data.StateID. A subclass supplies a register of state objects keyed by ID, and any ID
 * that is missing or not registered resolves to a shared EmptyState fallback. Clients ask for a
 * state change with CmdSetState, which sends a command. The authority handles it in AuthSetState:
 * it exits the old state, stores the new ID, marks the data dirty and enters the new state,
 * broadcasting visual RPCs that each peer routes to the state named in the RPC. Uses follow the
 * same pattern, and coroutines run on a separately created JobMaker instead of this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class NewTerminal<TData> : UsableCmdRpc<TData,
Transport.EmptyUsablePerformRpc>, ISimpleHintOwner
    where TData : NewTerminalData, new()
{
    public readonly Color TERMINAL_ACTIVE_COLOR =  new Color(9f / 255f, 91f / 255f, 9f / 255f, 1f);
    public readonly Color TERMINAL_NONACTIVE_COLOR = new Color(91f / 255f, 88f / 255f, 9f / 255f, 1f);
    public readonly Color TERMINAL_ERROR_COLOR = new Color(91f / 255f, 9f / 255f, 9f / 255f, 1f);
    public readonly Color TERMINAL_BROKEN_COLOR = Color.black;
    
    [Header("NewTerminal fields")]
    [SerializeField]
    string m_HintText = "Options:Controls:Use";
    [SerializeField]
    Transform m_HintTransformNullable;
    [SerializeField]
    Transform m_UsableTransformNullable;
    [Space]
    INewTerminalState m_EmptyState;
    /// <summary>
    /// Filled once from StatesRegisterCreator, so the same state instances are reused for the
    /// terminal's whole lifetime.
    /// </summary>
    Dictionary<string, INewTerminalState> m_StatesRegister;

    Sound m_Sound;
    BrandNewUI.SimpleHintCreator m_HintCreator;
    /// <summary>
    /// Created on the first StartCoroutine call and destroyed in OnUninit.
    /// </summary>
    JobMaker _ownJobMaker;

    #region Public defines

    /// <summary>
    /// Raised only through ForceHintUpdate, so subclasses must call it when the hint should
    /// refresh.
    /// </summary>
    public event Action HintChanged;

    protected INewTerminalState EmptyStateStub =>
        m_EmptyState ?? (m_EmptyState = new EmptyState(this));

    /// <summary>
    /// Resolved again on every access. For example, a StateID of "Broken" that is not a register
    /// key gives EmptyStateStub, and so does a null ID.
    /// </summary>
    public INewTerminalState State =>
        (Data.StateID != null && StatesRegister.ContainsKey(Data.StateID))
            ? StatesRegister[Data.StateID]
            : EmptyStateStub;
    
    /// <summary>
    /// Read only once, by StatesRegister. Later changes to what this getter returns are not seen.
    /// </summary>
    protected abstract Dictionary<string, INewTerminalState> StatesRegisterCreator { get; }

    protected Dictionary<string, INewTerminalState> StatesRegister =>
         m_StatesRegister ?? (m_StatesRegister = StatesRegisterCreator);

    /// <summary>
    /// An empty serialized hint key falls back to the same default as the field initializer.
    /// </summary>
    public virtual string HintText => 
        string.IsNullOrEmpty(m_HintText) ? "Options:Controls:Use" : m_HintText;

    public virtual Transform HintTransform => m_HintTransformNullable != null
        ? m_HintTransformNullable
        : UsableTransform;

    public virtual Vector3 HintOffset => Vector3.zero;

    public override Transform UsableTransform => m_UsableTransformNullable != null
        ? m_UsableTransformNullable
        : base.UsableTransform;

    /// <summary>
    /// Caches the component once found. If no Sound component exists, the lookup is repeated on
    /// every access because the field stays null.
    /// </summary>
    protected Sound Sound =>
        m_Sound != null ? m_Sound : (m_Sound = GetComponent<Sound>());

    BrandNewUI.SimpleHintCreator HintCreator =>
        m_HintCreator != null ? m_HintCreator : (m_HintCreator = GetComponent<BrandNewUI.SimpleHintCreator>());

    public override string DebugInfo =>
        base.DebugInfo + "\nCurrent state ID: " + State.Id + "\n";

    #endregion

    #region Override

    /// <summary>
    /// Seeds Data.StateID from the first entry the register's enumeration yields. With an empty
    /// register, SetInitalState receives the stub, but "EmptyState" is not a register key, so
    /// StateID stays unset and State still resolves to the stub.
    /// </summary>
    public override void CreateInitialData()
    {
        base.CreateInitialData();

        var state = StatesRegister.Values.FirstOrDefault();
        if (state != null)
        {
            SetInitalState(state);
        }
        else
        {
            SetInitalState(EmptyStateStub);
        }
    }

    /// <summary>
    /// All command and RPC handlers are registered before base.OnInit runs.
    /// </summary>
    public override void OnInit(bool hasAuthority)
    {
        Identity.RegisterCommandHandler<Transport.NewTerminalSetStateCmd>(RecieveSetStateCmd);

        Identity.RegisterRPCHandler<Transport.NewTerminalVisualEnterRpc>(RecieveVisualEnterRpc);
        Identity.RegisterRPCHandler<Transport.NewTerminalVisualPerformRpc>(RecieveVisualPerformRpc);
        Identity.RegisterRPCHandler<Transport.NewTerminalVisualPerformWithItemRpc>(RecieveVisualPerformWithItemRpc);
        Identity.RegisterRPCHandler<Transport.NewTerminalVisualExitRpc>(RecieveVisualExitRpc);
        Identity.RegisterRPCHandler<Transport.NewTerminalShowPopupRpc>(RecieveShowPopupRpc);

        base.OnInit(hasAuthority);
    }

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);
        // Refreshes visuals from whatever state the current data names once the object is both
        // enabled and initialized.
        State.UpdateVisualState();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        State.OnUpdate();
    }

    /// <summary>
    /// Calls the hiding StopAllCoroutines below, so routines running on the JobMaker are stopped
    /// before that JobMaker is destroyed.
    /// </summary>
    public override void OnUninit()
    {
        base.OnUninit();
        StopAllCoroutines();
        if(_ownJobMaker != null)
            Destroy(_ownJobMaker);
    }

    /// <summary>
    /// Left empty because perform visuals travel in the terminal-specific
    /// NewTerminalVisualPerformRpc sent by AuthPerform.
    /// </summary>
    protected override void ReceivePerformRpc(Transport.EmptyUsablePerformRpc rpc)
    {
    }

    #endregion

    #region Local

    public void CmdSetState(INewTerminalState state)
    {
        if (state != null)
        {
            CmdSetState(state.Id);
        }
    }

    /// <summary>
    /// A null or unregistered ID is dropped here without sending anything, and the authority checks
    /// the ID again on receipt.
    /// </summary>
    public void CmdSetState (string stateID)
    {
        if(stateID == null)
        {
            return;
        }

        if(!HasState(stateID))
        {
            return;
        }

        var rpc = new Transport.NewTerminalSetStateCmd
        {
            StateID = stateID
        };

        SendCommand(rpc);
    }


    /// <summary>
    /// Runs on the authority when a CmdSetState command arrives.
    /// </summary>
    void RecieveSetStateCmd(Transport.NewTerminalSetStateCmd cmd)
    {
        AuthSetState(cmd.StateID);
    }

    public void AuthSetState(INewTerminalState state)
    {
        if (!HasAuthority)
        {
            return;
        }

        if(state == null)
            return;

        if (!HasState(state.Id))
        {
            return;
        }

        AuthSetState(state.Id);
    }


    /// <summary>
    /// The order matters. The exit RPC and AuthExitState run while Data.StateID still holds the old
    /// ID, so the old state is the one that exits. After the ID changes, State resolves to the new
    /// state for the enter RPC and AuthEnterState. Requesting the current ID again still produces a
    /// full exit followed by a re-enter.
    /// </summary>
    public void AuthSetState (string stateID)
    {
        if (!HasAuthority)
        {
            return;
        }

        if (stateID == null)
            return;

        if (!HasState(stateID))
        {
            return;
        }

        //Send exit state
        {
            var rpc = new Transport.NewTerminalVisualExitRpc
            {
                Sender = KeyValueStorage.UID.Invalid,
                StateID = Data.StateID
            };

            SendRpc(rpc, 
                true, 
                Transport.Channel.ReliableSequenced, 
                true);
        }

        State.AuthExitState();

        // SetDirty marks the changed StateID for replication alongside the RPCs.
        Data.StateID = stateID;
        SetDirty("StateID changed");

        //Send enter state
        {
            var rpc = new Transport.NewTerminalVisualEnterRpc
            {
                Sender = KeyValueStorage.UID.Invalid,
                StateID = Data.StateID
            };

            SendRpc(rpc,
                true,
                Transport.Channel.ReliableSequenced,
                true);
        }

        State.AuthEnterState();
    }

    /// <summary>
    /// Writes the ID directly without RPCs or enter hooks, so it is intended for data creation.
    /// Unregistered states are ignored.
    /// </summary>
    protected void SetInitalState(INewTerminalState state)
    {
        if (state != null && HasState(state.Id))
        {
            Data.StateID = state.Id;
        }
    }

    #endregion

    #region Authorithy

    public override bool CanBeUsedBy(Player sender)
    {
        return base.CanBeUsedBy(sender);
    }

    /// <summary>
    /// Use with an item requires both the base check and a subclass that overrides IsUsedWithItem
    /// to return true.
    /// </summary>
    public override bool CanBeUsedWithItemBy(Player sender, Item item)
    {
        if (!base.CanBeUsedWithItemBy(sender, item))
        {
            return false;
        }

        return IsUsedWithItem;
    }

    protected virtual bool IsUsedWithItem => false;

    /// <summary>
    /// Sealed, so subclasses customize use through their state objects. The visual RPC goes out
    /// before the state's authority logic runs, and it carries the state ID current at that moment.
    /// </summary>
    public sealed override void AuthPerform(KeyValueStorage.UID sender)
    {
        base.AuthPerform(sender);

        if (!HasAuthority)
        {
            return;
        }

        var rpc = new Transport.NewTerminalVisualPerformRpc
        {
            Sender = sender,
            StateID = Data.StateID
        };

        SendRpc(rpc, 
            true, 
            Transport.Channel.ReliableSequenced, 
            true);

        State.AuthPerformState(sender);
    }

    /// <summary>
    /// The RPC carries the item so clients can pass it on to VisualPerformStateWithItem.
    /// </summary>
    public override void AuthPerformWithItem(KeyValueStorage.UID sender, Item item)
    {
        base.AuthPerformWithItem(sender, item);

        if (!HasAuthority)
        {
            return;
        }

        // Clients run RecieveVisualPerformWithItemRpc through the handler registered in
        // OnInit.
        var rpc = new Transport.NewTerminalVisualPerformWithItemRpc
        {
            Sender = sender,
            StateID = Data.StateID,
            Item = item
        };

        SendRpc(rpc,
            true,
            Transport.Channel.ReliableSequenced,
            true);

        State.AuthPerformStateWithItem(sender, item);
    }

#endregion

    #region Visual

    /// <summary>
    /// Visual handlers look up the state by the ID carried in the RPC, not by the current State, so
    /// an exit RPC reaches the old state even after the data has switched. Unknown IDs reach the
    /// stub's empty visual methods.
    /// </summary>
    void RecieveVisualEnterRpc(Transport.NewTerminalVisualEnterRpc rpc)
    {
        GetStateById(rpc.StateID).VisualEnterState();
    }

    void RecieveVisualPerformRpc(Transport.NewTerminalVisualPerformRpc rpc)
    {
        GetStateById(rpc.StateID).VisualPerformState(rpc.Sender);
    }

    void RecieveVisualPerformWithItemRpc(Transport.NewTerminalVisualPerformWithItemRpc rpc)
    {
        GetStateById(rpc.StateID).VisualPerformStateWithItem(rpc.Sender, rpc.Item);
    }

    void RecieveVisualExitRpc(Transport.NewTerminalVisualExitRpc rpc)
    {
        GetStateById(rpc.StateID).VisualExitState();
    }

    void RecieveShowPopupRpc (Transport.NewTerminalShowPopupRpc rpc)
    {
        ShowPopupLocal(rpc.Message, rpc.LifeTime);
    }

    #endregion

    #region Popup

    /// <summary>
    /// Broadcasts a popup that each receiver shows through ShowPopupLocal. Empty messages are
    /// dropped before sending.
    /// </summary>
    protected void ShowPopupViaRpc(string message, float lifeTime = 1.5f)
    {
        if(string.IsNullOrEmpty(message))
        {
            return;
        }

        var rpc = new Transport.NewTerminalShowPopupRpc
        {
            Message = message,
            LifeTime = lifeTime
        };

        SendRpc(rpc,
            true,
            Transport.Channel.ReliableSequenced,
            true);
    }

    protected void ShowPopupLocal(string message, float lifetime = 1.5f)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        // No popup is shown when the object has no SimpleHintCreator.
        if (HintCreator != null)
        {
            HintCreator.ShowPopup(message.T(), lifetime);
        }
    }

    #endregion

    #region utilities

    protected void ForceHintUpdate()
    {
        HintChanged?.Invoke();
    }

    bool HasState(string stateID)
    {
        if(stateID == null)
        {
            return false;
        }

        return StatesRegister.ContainsKey(stateID);
    }

    protected INewTerminalState GetStateById (string stateID)
    {
        return (stateID != null && StatesRegister.ContainsKey(stateID))
            ? StatesRegister[stateID]
            : EmptyStateStub;
    }

    /// <summary>
    /// Hides MonoBehaviour.StartCoroutine so that routines run on a JobMaker created on first use
    /// and named after this GameObject.
    /// </summary>
    protected new Coroutine StartCoroutine(IEnumerator routine)
    {
        if (_ownJobMaker == null)
        {
            _ownJobMaker = JobMaker.CreateJobMakerWithOwner(gameObject.name);
        }

        return _ownJobMaker.StartCoroutine(routine);
    }

    /// <summary>
    /// Stops the routine on both the JobMaker and this component, so a routine started by either
    /// path is covered.
    /// </summary>
    protected new void StopCoroutine(Coroutine routine)
    {
        if(_ownJobMaker != null)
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

    #endregion

    #region Classes

    /// <summary>
    /// Each action has an Auth method, which the authority calls directly, and a Visual method,
    /// which peers call from the matching RPC.
    /// </summary>
    public interface INewTerminalState
    {
        string Id { get; }

        void AuthEnterState();
        void VisualEnterState();

        void AuthPerformState(KeyValueStorage.UID sender);
        void VisualPerformState(KeyValueStorage.UID sender);

        void AuthPerformStateWithItem(KeyValueStorage.UID sender, Item item);
        void VisualPerformStateWithItem(KeyValueStorage.UID sender, Item item);

        void AuthExitState();
        void VisualExitState();

        void OnUpdate();

        void UpdateVisualState();
        bool IsEqual(INewTerminalState other);
    }

    /// <summary>
    /// Base for concrete states. It gives access to the owning terminal's authority flag, data,
    /// locator and dirty marking.
    /// </summary>
    public abstract class NewTerminalState<TTerminal> : INewTerminalState, IDisposable
        where TTerminal : NewTerminal<TData>
    {
        readonly TTerminal m_Terminal;

        public NewTerminalState(TTerminal terminal)
        {
            m_Terminal = terminal;
        }

        protected TTerminal Terminal => m_Terminal;

        protected bool HasAuthority => m_Terminal.HasAuthority;
        protected TData Data => m_Terminal.Data;
        protected GameServiceLocator Locator => m_Terminal.Locator;

        public abstract string Id { get; }

        /// <summary>
        /// Outside authority this only logs an error. Otherwise it does nothing, so overrides
        /// supply the real behavior.
        /// </summary>
        public virtual void AuthEnterState()
        {
            if (!HasAuthority)
            {
                Debug.LogError("Trying to authEnter state without authority!");
                return;
            }
        }

        public virtual void VisualEnterState()
        {
        }

        public virtual void AuthPerformState(KeyValueStorage.UID sender)
        {
            if (!HasAuthority)
            {
                Debug.LogError("Trying to authPerform state without authority!");
                return;
            }
        }

        public virtual void VisualPerformState(KeyValueStorage.UID sender)
        {
        }

        public virtual void AuthPerformStateWithItem(KeyValueStorage.UID sender, Item item)
        {
        }

        public virtual void VisualPerformStateWithItem(KeyValueStorage.UID sender, Item item)
        {
        }

        public virtual void AuthExitState()
        {
            if (!HasAuthority)
            {
                Debug.LogError("Trying to authPerform state without authority!");
                return;
            }
        }

        public virtual void VisualExitState()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnUninit()
        {
        }

        public virtual void UpdateVisualState()
        {

        }

        /// <summary>
        /// Two states are equal when their Id strings match, and a null other is never equal.
        /// </summary>
        public bool IsEqual(INewTerminalState other)
        {
            if(other == null)
            {
                return false;
            }

            return Id == other.Id;
        }

        protected void SetDirty(string reason = null)
        {
            m_Terminal.SetDirty(reason);
        }

        /// <summary>
        /// Exceptions from OnUninit are logged instead of propagated.
        /// </summary>
        public void Dispose()
        {
            try
            {
                OnUninit();
            }
            catch(Exception ex)
            {
                Debug.LogError("Error on dispose: " + ex.Message);
            }
        }
    }

    public class EmptyState : NewTerminalState<NewTerminal<TData>>
    {
        public override string Id => "EmptyState";

        /// <summary>
        /// Constructing this fallback always logs an error naming the GameObject.
        /// </summary>
        public EmptyState(NewTerminal<TData> terminal) : base(terminal)
        {
            Debug.LogError("Empty terminal state created on \"" + Terminal.gameObject.name + "\". Use CreateInitialData() to initialize terminal correctly.");
        }
    }

    #endregion
}
