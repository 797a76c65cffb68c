/*
 * Runs a networked door teleporter as a four-state machine: BeforeCleaning moves to Active through
 * CmdActivate, a use in Active starts Teleporting, and Teleporting counts down, moves every player
 * inside the capsule collider to a fixed spot near tile "SideQuest-11-2", then returns to Active.
 * The authority switches the terminal to Broken once the "S11TheDoor" quest is completed, and no
 * shown state leaves Broken. Auth* methods change state and data only on the authority. Visual*
 * and UpdateVisualState drive colors, particles and looping sounds on every peer. The countdown
 * lives in Data.Timer so it travels with the synced terminal data.
 */
using System.Collections.Generic;
using KeyValueStorage;
using Transport;
using UnityEngine;
using NewNetMsg;

namespace NetObjects
{
    [RequireComponent(typeof(Sound), typeof(MaterialColorChanger))]
    public class DoorTeleportTerminal : NewTerminal<DoorTeleportTerminalData>
    {
        /// <summary>
        /// Seconds between entering Teleporting and the teleport itself, checked each frame by
        /// Teleporting.OnUpdate through AuthCheckTimeout.
        /// </summary>
        private const float TELEPORT_DELAY = 3f;
        /// <summary>
        /// The same quest id is read to decide when to break the terminal and is sent to teleported
        /// players as the quest to track.
        /// </summary>
        private const string THE_DOOR_QUEST_ID = "S11TheDoor";
        [Header("DoorTeleport")]
        [SerializeField]
        private ParticleSystem m_TeleportParticles;
        [SerializeField]
        private ParticleSystem m_BoomParticles;
        [SerializeField]
        private Animator m_LightAnimator;
        [SerializeField]
        private GameObject m_AudioSource;
        /// <summary>
        /// Its area decides which players count as on the pad, both for the thought at countdown
        /// start and for the teleport itself.
        /// </summary>
        [SerializeField]
        private CapsuleCollider m_TeleportCollider;
        private MaterialColorChanger m_MaterialColorChanger;

        /// <summary>
        /// Builds new state objects on each read and keys them by each state's Id, so the strings
        /// passed to GetStateById below must match those Ids exactly.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var beforeCleaning = new BeforeCleaning(this);
                var active = new Active(this);
                var teleporting = new Teleporting(this);
                var broken = new Broken(this);

                return new Dictionary<string, INewTerminalState>
                {
                    { beforeCleaning.Id, beforeCleaning },
                    { active.Id, active },
                    { teleporting.Id, teleporting },
                    { broken.Id, broken }
                };
            }
        }

        private INewTerminalState BeforeCleaningState { get { return GetStateById("BeforeCleaning"); } }

        private INewTerminalState ActiveState => GetStateById("Active");

        private INewTerminalState TeleportingState => GetStateById("Teleporting");

        private INewTerminalState BrokenState => GetStateById("Broken");

        /// <summary>
        /// Looked up once and then cached; the RequireComponent attribute on the class keeps the
        /// component present.
        /// </summary>
        private MaterialColorChanger MaterialColorChanger => m_MaterialColorChanger ?? (m_MaterialColorChanger = GetComponent<MaterialColorChanger>());

        /// <summary>
        /// Re-queries the collider on every read, so callers get whoever stands on the pad right
        /// now. The mask has only the Player layer's bit set; for example, layer 8 gives 1&lt;&lt;8
        /// = 256.
        /// </summary>
        private IEnumerable<Player> PlayersOnTeleport => m_TeleportCollider.GetObjectsInArea<Player>(1<<LayerMask.NameToLayer("Player"));

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Skipping the check when already Broken stops the terminal from re-entering Broken
            // every frame after the quest completes.
            if (HasAuthority && !State.IsEqual(BrokenState) && Locator.QuestSystem.GetQuestById(THE_DOOR_QUEST_ID).QuestState == CompletionState.Completed)
            {
                AuthSetState(BrokenState);
            }
        }

        /// <summary>
        /// Has an effect only from BeforeCleaning; calls in any other state are ignored.
        /// </summary>
        public void CmdActivate()
        {
            if (State.IsEqual(BeforeCleaningState))
            {
                AuthSetState(ActiveState);
            }
        }

        /// <summary>
        /// Moves players on the pad and raises the "S11TeleportedIntoPast" quest event. It does
        /// nothing on peers without authority.
        /// </summary>
        private void AuthTeleportAllPlayers()
        {
            if (!HasAuthority)
            {
                return;
            }

            // One destination is computed per teleport as the tile's position plus a fixed offset,
            // so every teleported player lands on the same point.
            var teleportPosition = TileTemplate.GetPosition(Locator.World.GetIndexByTileId("SideQuest-11-2")) + new Vector3(-10,9,40);

            foreach (var playerCollider in PlayersOnTeleport)
            {
                // Each player keeps their current rotation; only the position changes.
                playerCollider.SendCommand(new SetTransformCmd
                {
                    Position = teleportPosition,
                    Rotation = playerCollider.transform.rotation
                });
                playerCollider.SendCommand(new TrackQuestCmd { QuestID = THE_DOOR_QUEST_ID });
            }
            // Sent once per teleport, after the loop, whether zero or many players were on the
            // pad.
            Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11TeleportedIntoPast"));
        }

        /// <summary>
        /// Passing true starts the teleport particles and fires the light trigger. Passing false
        /// plays the boom and stops the teleport particles. ResetTrigger clears any pending
        /// "LightOn" first, so the trigger is set fresh each time.
        /// </summary>
        private void VisualSetParticles(bool play)
        {
            if (play)
            {
                m_TeleportParticles.Play(true);
                m_LightAnimator.ResetTrigger("LightOn");
                m_LightAnimator.SetTrigger("LightOn");
            }
            else
            {
                m_BoomParticles.Play(true);
                m_TeleportParticles.Stop(true);
            }
        }

        public class BeforeCleaning : NewTerminalState<DoorTeleportTerminal>
        {
            public override string Id
            {
                get { return "BeforeCleaning"; }
            }

            public BeforeCleaning(DoorTeleportTerminal terminal) : base(terminal) { }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.MaterialColorChanger.MaterialEmissionColor = Terminal.TERMINAL_NONACTIVE_COLOR;
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.MaterialColorChanger.MaterialEmissionColor = Terminal.TERMINAL_NONACTIVE_COLOR;
                // Keeps the generator loop playing while the terminal waits to be cleaned, with
                // the same sound as Active and Teleporting.
                Terminal.Sound.LocalLoop(Terminal.m_AudioSource, "GeneratorSmallWork", 25f);
            }
        }

        public class Active : NewTerminalState<DoorTeleportTerminal>
        {
            public override string Id
            {
                get { return "Active"; }
            }

            public Active(DoorTeleportTerminal terminal) : base(terminal) { }

            /// <summary>
            /// Using the terminal while Active is what starts a teleport countdown.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.AuthSetState(Terminal.TeleportingState);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.MaterialColorChanger.MaterialEmissionColor = Terminal.TERMINAL_ACTIVE_COLOR;
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.MaterialColorChanger.MaterialEmissionColor = Terminal.TERMINAL_ACTIVE_COLOR;
                Terminal.Sound.LocalLoop(Terminal.m_AudioSource, "GeneratorSmallWork", 25f);
            }
        }

        public class Teleporting : NewTerminalState<DoorTeleportTerminal>
        {
            public override string Id
            {
                get { return "Teleporting"; }
            }

            public Teleporting(DoorTeleportTerminal terminal) : base(terminal) { }

            /// <summary>
            /// Sends each player currently on the pad a start thought. It then stores the countdown
            /// start in Data and marks the data dirty so peers receive it, and plays the teleport
            /// sound through the networked command.
            /// </summary>
            public override void AuthEnterState()
            {
                base.AuthEnterState();
                foreach(var player in Terminal.PlayersOnTeleport)
                {
                    player.MindSystem.Think("S11TeleportStart");
                }
                Data.Timer = Terminal.StartTimeout();
                SetDirty();
                Terminal.Sound.CmdPlay("Teleport", 25f, true);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.VisualSetParticles(true);
                Terminal.MaterialColorChanger.MaterialEmissionColor = Terminal.TERMINAL_ACTIVE_COLOR;
            }

            /// <summary>
            /// Puts the timer back to its idle -1 and marks the data dirty, so no stale countdown
            /// remains when the state is entered again.
            /// </summary>
            public override void AuthExitState()
            {
                base.AuthExitState();
                Data.Timer = -1f;
                SetDirty();
            }

            public override void VisualExitState()
            {
                base.VisualExitState();
                Terminal.VisualSetParticles(false);
            }

            public override void OnUpdate()
            {
                base.OnUpdate();
                // Once TELEPORT_DELAY (3 s) has passed, players are teleported before the switch
                // back to Active. AuthExitState therefore resets the timer only after the
                // teleport, and the terminal can be used again for another trip.
                if (HasAuthority && Terminal.AuthCheckTimeout(ref Data.Timer, TELEPORT_DELAY))
                {
                    Terminal.AuthTeleportAllPlayers();
                    Terminal.AuthSetState(Terminal.ActiveState);
                }
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.MaterialColorChanger.MaterialEmissionColor = Terminal.TERMINAL_ACTIVE_COLOR;
                Terminal.Sound.LocalLoop(Terminal.m_AudioSource, "GeneratorSmallWork", 25f);
            }
        }

        public class Broken : NewTerminalState<DoorTeleportTerminal>
        {
            public override string Id
            {
                get { return "Broken"; }
            }

            public Broken(DoorTeleportTerminal terminal) : base(terminal) { }

            /// <summary>
            /// Any use of a broken terminal only shows the terminal error popup for 1.5 seconds.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.ShowPopupViaRpc("Dialog:Terminal:Error", 1.5f);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.MaterialColorChanger.MaterialEmissionColor = Terminal.TERMINAL_ERROR_COLOR;
                Terminal.Sound.LocalLoop(Terminal.m_AudioSource, "generator_power_off", 25f);
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.MaterialColorChanger.MaterialEmissionColor = Terminal.TERMINAL_ERROR_COLOR;
                Terminal.Sound.LocalLoop(Terminal.m_AudioSource, "generator_power_off", 25f);
            }
        }
    }
}
