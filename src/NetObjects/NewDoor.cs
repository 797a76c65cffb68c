/*
 * A networked door with two states, Closed and Opened, built on the lockable terminal base.
 * CmdOpen, CmdClose and CmdSwitchOpenState check the current state and the lock, then ask for a
 * state change. The nested state objects do the rest: on the authority side they handle sounds,
 * quest events, unlocking by sender or by item, and unfading ceiling terminals. On the visual side
 * they set animator triggers and raise DoorOpened and DoorClosed. Every Auth method returns early
 * unless HasAuthority is true. CreateInitialData applies the state chosen in the inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NewNetMsg;

namespace NetObjects {
    public class NewDoor : LockableTerminal, IUsableWithItemHintOwner, ISimpleHintOwner
    {
        [Header("New Door")] 
        [SerializeField] private DoorState m_InitialState;

        [Header("Lockpicking Sounds")] 
        [SerializeField] private string m_StuckSoundId = "DoorOpen";
        [SerializeField] private string m_UnlockSoundId = "ScrapSearching";

        [SerializeField] private string m_CloseSoundID = "DoorOpen";
        [SerializeField] private string m_OpenSoundID = "DoorOpen";
        [SerializeField] private float m_SoundRadius = 15.0f;

        /// <summary>
        /// Optional anchor for the hint. When it is unset, HintTransform falls back to the base
        /// terminal's transform.
        /// </summary>
        [SerializeField] private Transform m_HintTransform;
        
        /// <summary>
        /// Every listed terminal gets CmdUnfade each time the door enters Opened on the authority
        /// side.
        /// </summary>
        [SerializeField] private List<CeilingFadeTerminal> m_CeilingTerminalsToUnfade;

        [Header("QuestEvents")] 
        [SerializeField] private string m_OpenQuestEvent;
        [SerializeField] private string m_CloseQuestEvent;
        [SerializeField] private string m_StuckPopupMessage;

        /// <summary>
        /// Filled lazily by the Animator property.
        /// </summary>
        private Animator m_Animator;

        /// <summary>
        /// Both events start as empty delegates, so the states can invoke them without a null
        /// check. They fire from VisualEnterState, not from UpdateVisualState.
        /// </summary>
        public event Action DoorOpened = () => { };

        public event Action DoorClosed = () => { };

        /// <summary>
        /// The hint offers the opposite action: "Close" while Opened, and "Open" in every other
        /// state.
        /// </summary>
        public override string HintText => State.IsEqual(OpenedState) ? "Dialog:Door:Close" : "Dialog:Door:Open";

        public override Transform HintTransform => m_HintTransform != null ? m_HintTransform : base.HintTransform;

        /// <summary>
        /// On first use this finds the first Animator on this object or its children and caches it.
        /// If none exists, the search repeats on every access.
        /// </summary>
        private Animator Animator => m_Animator != null ? m_Animator : m_Animator = GetComponentInChildren<Animator>();

        /// <summary>
        /// Each read builds new state instances, keyed by their own Id. ClosedState and OpenedState
        /// look them up by the literal ids "Closed" and "Opened", so those strings must match the
        /// Id overrides.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                INewTerminalState closedState = new Closed(this);
                INewTerminalState openedState = new Opened(this);

                return new Dictionary<string, INewTerminalState>
                {
                    {closedState.Id, closedState},
                    {openedState.Id, openedState}
                };
            }
        }

        /// <summary>
        /// Item use is offered only while the door is closed and its lock can be interacted with.
        /// </summary>
        protected override bool IsUsedWithItem => State.IsEqual(ClosedState) && IsLockCanBeInteracted;

        public bool IsOpened => State.IsEqual(OpenedState);
        
        public INewTerminalState ClosedState => GetStateById("Closed");
        public INewTerminalState OpenedState => GetStateById("Opened");

        /// <summary>
        /// The item hint is shown only when the door is locked and its lock accepts an item.
        /// </summary>
        public bool ShowUseWithItemHint => IsLocked && IsLockCanBeInteractedWithItem;

        /// <summary>
        /// The base data is created first, then the inspector's initial state is applied on top of
        /// it.
        /// </summary>
        public override void CreateInitialData()
        {
            base.CreateInitialData();

            switch (m_InitialState)
            {
                case DoorState.Closed:
                    SetInitalState(ClosedState);
                    break;
                case DoorState.Opened:
                    SetInitalState(OpenedState);
                    break;
            }
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
        }

        /// <summary>
        /// A closed locked door only plays the stuck sound and stays closed. A closed unlocked door
        /// is asked to open, and an opened door is asked to close.
        /// </summary>
        public void CmdSwitchOpenState()
        {
            if (State.IsEqual(ClosedState))
            {
                if (IsLocked)
                {
                    if (Sound != null)
                        Sound.CmdPlay(m_StuckSoundId, m_SoundRadius);
                }
                else
                    CmdSetState(OpenedState);
            }
            else if (State.IsEqual(OpenedState))
                CmdSetState(ClosedState);
        }

        /// <summary>
        /// Works like CmdSwitchOpenState for a closed door, but a door that is already open is left
        /// alone.
        /// </summary>
        public void CmdOpen()
        {
            if (State.IsEqual(ClosedState))
            {
                if (IsLocked)
                {
                    if (Sound != null)
                        Sound.CmdPlay(m_StuckSoundId, m_SoundRadius);
                }
                else
                    CmdSetState(OpenedState);
            }
        }

        /// <summary>
        /// Closing never checks the lock.
        /// </summary>
        public void CmdClose()
        {
            if (State.IsEqual(OpenedState))
                CmdSetState(ClosedState);
        }

        /// <summary>
        /// Both states use this helper. It does nothing without authority and logs an error when
        /// the Sound component is missing.
        /// </summary>
        private void AuthPlaySound(string sound)
        {
            if (!HasAuthority)
                return;

            if (Sound != null)
                Sound.CmdPlay(sound, m_SoundRadius);
            else
                Debug.LogError("NewDoor has missing sound component!");
        }

        public string UseWithItemText(Item a) => "Interface:ToUnlock";

        /// <summary>
        /// Uses the unlock conditions while Data.IsLocked is true and the lock conditions
        /// otherwise. Returns true at the first condition that accepts the item; an empty list
        /// gives false.
        /// </summary>
        public bool IsRequiredItem(Item item)
        {
            foreach (var lockingCondition in Data.IsLocked ? m_UnlockConditions : m_LockConditions)
            {
                if (lockingCondition.IsRequiredItem(item))
                    return true;
            }

            return false;
        }
        
        #region States
        /// <summary>
        /// In the Closed state, plain use tries to unlock if needed and then opens. Use with an
        /// item only unlocks or locks, and never opens.
        /// </summary>
        public class Closed : NewTerminalState<NewDoor>
        {
            public Closed(NewDoor terminal) : base(terminal)
            {
            }

            public override string Id => "Closed";

            /// <summary>
            /// Authority-side effects of closing: the close sound, then the optional quest event.
            /// </summary>
            public override void AuthEnterState()
            {
                base.AuthEnterState();

                if (!HasAuthority)
                    return;

                Terminal.AuthPlaySound(Terminal.m_CloseSoundID);

                if (!string.IsNullOrEmpty(Terminal.m_CloseQuestEvent))
                    Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom(Terminal.m_CloseQuestEvent));
            }

            /// <summary>
            /// Open is reset before Close is set, so a pending Open trigger cannot fire after the
            /// close. DoorClosed listeners are then notified.
            /// </summary>
            public override void VisualEnterState()
            {
                base.VisualEnterState();

                Terminal.Animator.ResetTrigger("Open");
                Terminal.Animator.SetTrigger("Close");

                Terminal.DoorClosed();
            }

            /// <summary>
            /// If the door is locked, the sender gets one unlock attempt. Success plays the unlock
            /// sound and opens the door; failure plays the stuck sound and shows the stuck popup.
            /// An unlocked door opens directly.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);

                if (!HasAuthority)
                    return;

                if (Terminal.IsLocked)
                {
                    if (Terminal.AuthTryToSetLockedBySender(false, sender))
                    {
                        Terminal.AuthPlaySound(Terminal.m_UnlockSoundId);
                        AuthOpenDoor();
                    }
                    else
                    {
                        Terminal.AuthPlaySound(Terminal.m_StuckSoundId);
                        Terminal.ShowPopupViaRpc(Terminal.m_StuckPopupMessage);
                    }
                }
                else
                {
                    AuthOpenDoor();
                }
            }

            public override void AuthPerformStateWithItem(KeyValueStorage.UID sender, Item item)
            {
                base.AuthPerformStateWithItem(sender, item);

                if (!HasAuthority)
                    return;

                // The player is captured by the callbacks given to the lock helpers, which hand
                // items to that player's inventory or drop them at the door's position.
                Player player = Terminal.Locator.ObjectCreator.Get<Player>(sender);

                // If the door is locked, the item tries to unlock it, and the door stays closed
                // even on success. If it is unlocked, the same helper is called with true to lock
                // it; success also plays m_UnlockSoundId, and failure plays only the stuck sound,
                // with no popup.
                if (Terminal.IsLocked)
                {
                    if (Terminal.AuthTryToSetLockedBySenderWithItem(false, sender, item,
                        (i) => { player.Inventory.SendCommand(new InvAddOrThrowCmd { Item = i, DropPosition = Terminal.transform.position }); }))
                    {
                        Terminal.AuthPlaySound(Terminal.m_UnlockSoundId);
                    }
                    else
                    {
                        Terminal.AuthPlaySound(Terminal.m_StuckSoundId);
                        Terminal.ShowPopupViaRpc(Terminal.m_StuckPopupMessage);
                    }
                }
                else
                {
                    if (Terminal.AuthTryToSetLockedBySenderWithItem(true, sender, item, (i) => { player.Inventory.SendCommand(new InvAddOrThrowCmd { Item = i, DropPosition = Terminal.transform.position }); }))
                    {
                        Terminal.AuthPlaySound(Terminal.m_UnlockSoundId);
                    }
                    else
                    {
                        Terminal.AuthPlaySound(Terminal.m_StuckSoundId);
                    }
                }
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();

                // If base layer 0 has a "Closed" state, the animator jumps to its end (normalized
                // time 1), so the door shows the finished pose at once. Otherwise it sets the same
                // triggers as VisualEnterState, without raising DoorClosed.
                if (Terminal.Animator.HasState(0, Animator.StringToHash("Closed")))
                {
                    Terminal.Animator.Play("Closed", 0, 1.0f);
                }
                else
                {
                    Terminal.Animator.ResetTrigger("Open");
                    Terminal.Animator.SetTrigger("Close");
                }
            }

            /// <summary>
            /// Moves to Opened through AuthSetState rather than the CmdSetState path used by
            /// CmdOpen.
            /// </summary>
            private void AuthOpenDoor()
            {
                if (!HasAuthority)
                    return;

                Terminal.AuthSetState(Terminal.OpenedState);
            }
        }

        /// <summary>
        /// In the Opened state, plain use closes the door with no lock check.
        /// </summary>
        public class Opened : NewTerminalState<NewDoor>
        {
            public Opened(NewDoor terminal) : base(terminal)
            {
            }

            public override string Id => "Opened";

            public override void AuthEnterState()
            {
                base.AuthEnterState();

                if (!HasAuthority)
                    return;

                // The open sound plays first, then each listed ceiling terminal is unfaded, then
                // the optional quest event is sent.
                Terminal.AuthPlaySound(Terminal.m_OpenSoundID);

                foreach (var creationTerminal in Terminal.m_CeilingTerminalsToUnfade)
                {
                    creationTerminal.CmdUnfade();
                }

                if (!string.IsNullOrEmpty(Terminal.m_OpenQuestEvent))
                    Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom(Terminal.m_OpenQuestEvent));
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();

                // Mirrors Closed: Close is reset before Open is set, then DoorOpened is raised.
                Terminal.Animator.ResetTrigger("Close");
                Terminal.Animator.SetTrigger("Open");

                Terminal.DoorOpened();
            }

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);

                if (!HasAuthority)
                    return;

                Terminal.AuthSetState(Terminal.ClosedState);
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();

                // Jumps to the end of an "Opened" animator state if layer 0 has one. Otherwise it
                // sets the Open trigger without raising DoorOpened.
                if (Terminal.Animator.HasState(0, Animator.StringToHash("Opened")))
                {
                    Terminal.Animator.Play("Opened", 0, 1.0f);
                }
                else
                {
                    Terminal.Animator.ResetTrigger("Close");
                    Terminal.Animator.SetTrigger("Open");
                }
            }
        }
        #endregion
    }
}
