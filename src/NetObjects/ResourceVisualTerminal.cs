/*
 * Shows one of three models for a resource, unbroken, damaged or broken, as three terminal states.
 * CmdUpdateResourceState maps a ResourceVisualStateType to the matching state and requests it only
 * on the authority instance, and only when the terminal is not already in that state. Each state
 * hides all three objects and then activates its own, so exactly one model is shown. Entering a
 * state plays the shared state-change particles, and entering Damaged or Broken also plays the
 * break sound. UpdateVisualState repeats the model switch without particles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects
{
    public class ResourceVisualTerminal : NewTerminal
    {
        [SerializeField]
        private GameObject m_Unbroken;

        [SerializeField]
        private GameObject m_Damaged;

        [SerializeField]
        private GameObject m_Broken;

        /// <summary>
        /// Played on entry into any of the three states.
        /// </summary>
        [SerializeField]
        [Space]
        private List<ParticleSystem> m_StateChangeParticlesNullable;

        /// <summary>
        /// Shared by Damaged and Broken; Unbroken plays no sound.
        /// </summary>
        [SerializeField]
        private string m_BreakSound;

        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                INewTerminalState unbroken = new ResourceVisualTerminal.Unbroken(this);
                INewTerminalState damaged = new ResourceVisualTerminal.Damaged(this);
                INewTerminalState broken = new ResourceVisualTerminal.Broken(this);
                return new Dictionary<string, INewTerminalState>
                {
                    {
                        unbroken.Id,
                        unbroken
                    },
                    {
                        damaged.Id,
                        damaged
                    },
                    {
                        broken.Id,
                        broken
                    }
                };
            }
        }

        private INewTerminalState UnbrokenState
        {
            get
            {
                return this.GetStateById("Unbroken");
            }
        }

        private INewTerminalState DamagedState
        {
            get
            {
                return this.GetStateById("Damaged");
            }
        }

        private INewTerminalState BrokenState
        {
            get
            {
                return this.GetStateById("Broken");
            }
        }

        public void CmdUpdateResourceState(ResourceVisualStateType type)
        {
            // Without authority the call is dropped, not forwarded.
            if (!this.HasAuthority)
            {
                return;
            }
            switch (type)
            {
                case ResourceVisualStateType.Unbroken:
                    // Skipping the request when already in the target state avoids replaying the
                    // sound and particles. For example, two Damaged updates in a row change the
                    // state once.
                    if (!this.State.IsEqual(this.UnbrokenState))
                    {
                        this.CmdSetState(this.UnbrokenState);
                        return;
                    }
                    break;
                case ResourceVisualStateType.Damaged:
                    if (!this.State.IsEqual(this.DamagedState))
                    {
                        this.CmdSetState(this.DamagedState);
                        return;
                    }
                    break;
                case ResourceVisualStateType.Broken:
                    if (!this.State.IsEqual(this.BrokenState))
                    {
                        this.CmdSetState(this.BrokenState);
                        return;
                    }
                    break;
                // Values outside the three known types are ignored.
                default:
                    break;
            }
        }

        /// <summary>
        /// Called before activating one object, so switching from any state leaves only the new
        /// model active. All three references must be assigned.
        /// </summary>
        private void DeactivateAllObjects()
        {
            this.m_Unbroken.SetActive(false);
            this.m_Damaged.SetActive(false);
            this.m_Broken.SetActive(false);
        }

        public class Unbroken : NewTerminalState<ResourceVisualTerminal>
        {
            public override string Id
            {
                get
                {
                    return "Unbroken";
                }
            }

            public Unbroken(ResourceVisualTerminal terminal) : base(terminal)
            {
            }

            /// <summary>
            /// Entering Unbroken plays no sound, unlike Damaged and Broken, but still plays the
            /// particles.
            /// </summary>
            public override void VisualEnterState()
            {
                base.VisualEnterState();
                this.Terminal.DeactivateAllObjects();
                this.Terminal.m_Unbroken.SetActive(true);
                if (this.Terminal.m_StateChangeParticlesNullable.Count > 0)
                {
                    using (List<ParticleSystem>.Enumerator enumerator = this.Terminal.m_StateChangeParticlesNullable.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            ParticleSystem particleSystem = enumerator.Current;
                            particleSystem.Play();
                        }
                    }
                }
            }

            /// <summary>
            /// Restores the model without particles, so showing an existing state does not look
            /// like a fresh change.
            /// </summary>
            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                this.Terminal.DeactivateAllObjects();
                this.Terminal.m_Unbroken.SetActive(true);
            }
        }

        public class Damaged : NewTerminalState<ResourceVisualTerminal>
        {
            public override string Id
            {
                get
                {
                    return "Damaged";
                }
            }

            public Damaged(ResourceVisualTerminal terminal) : base(terminal)
            {
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                // Uses the same break sound as Broken, so damaging and breaking sound alike.
                this.Terminal.Sound.CmdPlay(this.Terminal.m_BreakSound, 10f, true, false);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                // Hides whichever model was shown before, whether Unbroken or Broken.
                this.Terminal.DeactivateAllObjects();
                this.Terminal.m_Damaged.SetActive(true);
                if (this.Terminal.m_StateChangeParticlesNullable.Count > 0)
                {
                    using (List<ParticleSystem>.Enumerator enumerator = this.Terminal.m_StateChangeParticlesNullable.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            ParticleSystem particleSystem = enumerator.Current;
                            particleSystem.Play();
                        }
                    }
                }
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                // Same model switch as VisualEnterState, minus the particles.
                this.Terminal.DeactivateAllObjects();
                this.Terminal.m_Damaged.SetActive(true);
            }
        }

        public class Broken : NewTerminalState<ResourceVisualTerminal>
        {
            public override string Id
            {
                get
                {
                    return "Broken";
                }
            }

            public Broken(ResourceVisualTerminal terminal) : base(terminal)
            {
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                // Entering Broken plays the break sound again, even when coming straight from
                // Damaged.
                this.Terminal.Sound.CmdPlay(this.Terminal.m_BreakSound, 10f, true, false);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                // Leaves only the broken model visible.
                this.Terminal.DeactivateAllObjects();
                this.Terminal.m_Broken.SetActive(true);
                if (this.Terminal.m_StateChangeParticlesNullable.Count > 0)
                {
                    using (List<ParticleSystem>.Enumerator enumerator = this.Terminal.m_StateChangeParticlesNullable.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            ParticleSystem particleSystem = enumerator.Current;
                            particleSystem.Play();
                        }
                    }
                }
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                // Shows the broken model without particles or sound.
                this.Terminal.DeactivateAllObjects();
                this.Terminal.m_Broken.SetActive(true);
            }
        }
    }
}
