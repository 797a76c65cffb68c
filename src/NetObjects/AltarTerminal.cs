/*
 * Runs a networked altar with two states, Closed and Opened, on the shared terminal state machine.
 * StatesRegisterCreator builds the states, and ClosedState and OpenedState find them again by id,
 * so each lookup string must match the Id its state returns. CmdOpen asks for the move to Opened
 * and does nothing unless the altar is Closed. Each state splits its work three ways: Auth hooks
 * play sound and message nearby players, VisualEnterState animates the change, and
 * UpdateVisualState snaps the animator to the final pose.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects
{
    [RequireComponent(typeof(Sound))]
    public class AltarTerminal : NewTerminal
    {
        [SerializeField]
        private string m_OpenSoundId;

        [SerializeField]
        private ParticleSystem m_Particles;

        [SerializeField]
        private BoxCollider m_MindTrigger;

        private Animator m_Animator;

        /// <summary>
        /// The state is looked up on each access. "Closed" must equal Closed.Id for the lookup to
        /// find the registered state.
        /// </summary>
        public NewTerminal<NewTerminalData>.INewTerminalState ClosedState
        {
            get
            {
                return this.GetStateById("Closed");
            }
        }

        public NewTerminal<NewTerminalData>.INewTerminalState OpenedState
        {
            get
            {
                return this.GetStateById("Opened");
            }
        }

        /// <summary>
        /// Builds a new pair of state objects on each read. Each is keyed by its own Id, so the
        /// keys match what GetStateById is later asked for.
        /// </summary>
        protected override Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState> StatesRegisterCreator
        {
            get
            {
                NewTerminal<NewTerminalData>.INewTerminalState closed = new AltarTerminal.Closed(this);
                NewTerminal<NewTerminalData>.INewTerminalState opened = new AltarTerminal.Opened(this);
                return new Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState>
                {
                    {
                        closed.Id,
                        closed
                    },
                    {
                        opened.Id,
                        opened
                    }
                };
            }
        }

        /// <summary>
        /// Fetched lazily from this object or its children, then cached. Unity's overloaded null
        /// test makes it fetch again if the cached animator has been destroyed.
        /// </summary>
        private Animator Animator
        {
            get
            {
                if (!(this.m_Animator != null))
                {
                    return this.m_Animator = base.GetComponentInChildren<Animator>();
                }
                return this.m_Animator;
            }
        }

        /// <summary>
        /// Only a Closed altar requests a state change. Calling this while Opened is a no-op, so
        /// repeated open requests do not replay the opening.
        /// </summary>
        public void CmdOpen()
        {
            if (this.State.IsEqual(this.ClosedState))
            {
                this.CmdSetState(this.OpenedState);
            }
        }

        public class Closed : NewTerminal<NewTerminalData>.NewTerminalState<AltarTerminal>
        {
            public override string Id
            {
                get
                {
                    return "Closed";
                }
            }

            public Closed(AltarTerminal terminal) : base(terminal)
            {
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                // Entering Closed plays the same sound id as opening, so there is no separate
                // closing sound.
                this.Terminal.Sound.CmdPlay(this.Terminal.m_OpenSoundId, 10f, true, false);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                // Clears any pending Open trigger first, so a quick open-then-close does not leave
                // both triggers queued.
                this.Terminal.Animator.ResetTrigger("Open");
                this.Terminal.Animator.SetTrigger("Close");
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                // Unlike VisualEnterState, this jumps layer 0 straight to the end (normalized time
                // 1) of the Closed animation with no transition.
                this.Terminal.Animator.Play(Animator.StringToHash("Closed"), 0, 1f);
            }
        }

        public class Opened : NewTerminal<NewTerminalData>.NewTerminalState<AltarTerminal>
        {
            public override string Id
            {
                get
                {
                    return "Opened";
                }
            }

            public Opened(AltarTerminal terminal) : base(terminal)
            {
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                this.Terminal.Sound.CmdPlay(this.Terminal.m_OpenSoundId, 10f, true, false);
                // The mind trigger is optional. Without it, opening sends no thoughts.
                if (this.Terminal.m_MindTrigger != null)
                {
                    // Each Player found inside the trigger box on the Player layer at the moment
                    // of opening gets a one-time thought command. Players outside the box get
                    // nothing.
                    foreach (Player player in ColliderExtensions.GetObjectsInArea<Player>(this.Terminal.m_MindTrigger, LayerMask.GetMask(new string[]
                    {
                        "Player"
                    })))
                    {
                        player.SendCommand<Transport.ThinkCmdMsg>(new Transport.ThinkCmdMsg
                        {
                            Once = true,
                            ThinkId = "Mind:Kennicott:AltarMoved"
                        });
                    }
                }
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                this.Terminal.Animator.ResetTrigger("Close");
                this.Terminal.Animator.SetTrigger("Open");
                // The particle system is optional. Unity's null test skips it when it is
                // unassigned.
                ParticleSystem particles = this.Terminal.m_Particles;
                if (particles == null)
                {
                    return;
                }
                particles.Play();
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                this.Terminal.Animator.Play(Animator.StringToHash("Opened"), 0, 1f);
            }
        }
    }
}
