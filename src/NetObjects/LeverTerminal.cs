/*
 * Runs one lever of the puzzle with two states, Raised and Lowered. Using a raised lever moves it
 * to Lowered, and entering Lowered reports the lever's index to the linked LeversPuzzleController.
 * The controller raises the lever again through CmdRaise when a sequence fails. Each state fires
 * an animator trigger on entry and jumps to its final pose in UpdateVisualState.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects
{
    [RequireComponent(typeof(Sound))]
    public class LeverTerminal : NewTerminal
    {
        /// <summary>
        /// Cast to int and sent to the controller, so these values must line up with the
        /// controller's key sequence.
        /// </summary>
        [SerializeField]
        private LeverIndex m_Index;

        [SerializeField]
        private LeversPuzzleController m_Controller;

        [Space]
        [SerializeField]
        private string m_LowerSoundId;

        [SerializeField]
        private string m_RaiseSoundId;

        private Animator m_Animator;

        public NewTerminal<NewTerminalData>.INewTerminalState RaisedState
        {
            get
            {
                return this.GetStateById("Raised");
            }
        }

        public NewTerminal<NewTerminalData>.INewTerminalState LoweredState
        {
            get
            {
                return this.GetStateById("Lowered");
            }
        }

        protected override Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState> StatesRegisterCreator
        {
            get
            {
                NewTerminal<NewTerminalData>.INewTerminalState raised = new LeverTerminal.Raised(this);
                NewTerminal<NewTerminalData>.INewTerminalState lowered = new LeverTerminal.Lowered(this);
                return new Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState>
                {
                    {
                        raised.Id,
                        raised
                    },
                    {
                        lowered.Id,
                        lowered
                    }
                };
            }
        }

        /// <summary>
        /// Found lazily in this object or its children, and fetched again if the cached animator
        /// was destroyed.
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
        /// Only a Lowered lever is raised. A raised lever ignores the call, which lets the
        /// controller call this on every lever at once.
        /// </summary>
        public void CmdRaise()
        {
            if (this.State.IsEqual(this.LoweredState))
            {
                this.CmdSetState(this.RaisedState);
            }
        }

        public class Raised : NewTerminal<NewTerminalData>.NewTerminalState<LeverTerminal>
        {
            public override string Id
            {
                get
                {
                    return "Raised";
                }
            }

            public Raised(LeverTerminal terminal) : base(terminal)
            {
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                this.Terminal.Sound.CmdPlay(this.Terminal.m_RaiseSoundId, 10f, true, false);
            }

            /// <summary>
            /// Using a raised lever lowers it. Lowered overrides no perform handler, so CmdRaise is
            /// what brings it back up.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                this.Terminal.AuthSetState(this.Terminal.LoweredState);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                // Clears the opposite trigger first, so a quick lower-then-raise does not leave
                // both triggers pending.
                this.Terminal.Animator.ResetTrigger("Lower");
                this.Terminal.Animator.SetTrigger("Raise");
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                // Jumps to the end of the Raised animation on layer 0, with no transition.
                this.Terminal.Animator.Play(Animator.StringToHash("Raised"), 0, 1f);
            }
        }

        public class Lowered : NewTerminal<NewTerminalData>.NewTerminalState<LeverTerminal>
        {
            public override string Id
            {
                get
                {
                    return "Lowered";
                }
            }

            public Lowered(LeverTerminal terminal) : base(terminal)
            {
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                // Reports to the controller before playing its own sound. A wrong third lever
                // makes the controller raise all levers, this one included.
                this.Terminal.m_Controller.CmdLeverLowered((int)this.Terminal.m_Index);
                this.Terminal.Sound.CmdPlay(this.Terminal.m_LowerSoundId, 10f, true, false);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                // Mirrors Raised: clear the pending Raise trigger, then fire Lower.
                this.Terminal.Animator.ResetTrigger("Raise");
                this.Terminal.Animator.SetTrigger("Lower");
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                this.Terminal.Animator.Play(Animator.StringToHash("Lowered"), 0, 1f);
            }
        }
    }
}
