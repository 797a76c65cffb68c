/*
 * Drives a basement light as a two-state terminal: Error tints it with the error color, while
 * Active tints it with the active color and brings it up with an optional flicker. New objects
 * start in Error, and the IPowered calls, CmdActivate, CmdSetError and CmdToggle request the
 * opposite state only when the current one allows it, so the generator's CmdActivate does nothing
 * on a light that is already active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects
{
    [RequireComponent(typeof(Light))]
    public class WendigoBasementLight : NewTerminal, IPowered
    {
        [SerializeField] private bool m_WithAnimation = true;
        [SerializeField] private Color m_ErrorColor;
        [SerializeField] private Color m_ActiveColor;

        private Light m_Light;
        private Animator m_Animator;

        /// <summary>
        /// Intensity captured on entering Active and used as the flicker's target level.
        /// </summary>
        private float m_InitialIntensity;

        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var errorState = new Error(this);
                var activeState = new Active(this);

                return new Dictionary<string, INewTerminalState>
                {
                    {errorState.Id, errorState},
                    {activeState.Id, activeState}
                };
            }
        }

        private Light Light => m_Light != null ? m_Light : m_Light = GetComponent<Light>();
        private Animator Animator => m_Animator != null ? m_Animator : m_Animator = GetComponent<Animator>();

        public INewTerminalState ErrorState => GetStateById(Error.STATE_ID);

        public INewTerminalState ActiveState => GetStateById(Active.STATE_ID);

        public override void CreateInitialData()
        {
            base.CreateInitialData();
            
            // Every new instance starts in Error until something activates it.
            SetInitalState(ErrorState);
        }

        public void CmdActivate()
        {
            if(State.IsEqual(ErrorState)) CmdSetState(ActiveState);
        }
        
        public void CmdSetError()
        {
            if(State.IsEqual(ActiveState)) CmdSetState(ErrorState);
        }

        public void CmdPowerOn() => CmdActivate();

        public void CmdPowerOff() => CmdSetError();

        /// <summary>
        /// Flips between the two states; if the terminal is in neither, nothing happens.
        /// </summary>
        public void CmdToggle()
        {
            if (State.IsEqual(ErrorState))
            {
                CmdSetState(ActiveState);
                return;
            }
                
            if (State.IsEqual(ActiveState))
            {
                CmdSetState(ErrorState);
            }
        }


        public class Error : NewTerminalState<WendigoBasementLight>
        {
            public const string STATE_ID = "Error";

            public override string Id => STATE_ID;

            public Error(WendigoBasementLight terminal) : base(terminal)
            {
            }
            
            public override void VisualEnterState()
            {
                base.VisualEnterState();

                Terminal.Light.color = Terminal.m_ErrorColor;
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.Light.color = Terminal.m_ErrorColor;
            }
        }

        public class Active : NewTerminalState<WendigoBasementLight>
        {
            public const string STATE_ID = "Active";

            public override string Id => STATE_ID;

            public Active(WendigoBasementLight terminal) : base(terminal)
            {
            }
            
            public override void VisualEnterState()
            {
                base.VisualEnterState();

                Terminal.Light.color = Terminal.m_ActiveColor;

                // Recorded before the coroutine starts, so the loop climbs toward the intensity
                // set before entry rather than toward a value it changes itself.
                Terminal.m_InitialIntensity = Terminal.Light.intensity;
                Terminal.StartCoroutine(LightOn());
            }

            /// <summary>
            /// Reapplies only the color; the flicker and intensity change run only on actual entry.
            /// </summary>
            public override void UpdateVisualState()
            {
                base.UpdateVisualState();

                Terminal.Light.color = Terminal.m_ActiveColor;
            }

            private IEnumerator LightOn()
            {
                Terminal.Light.enabled = true;

                if (Terminal.m_WithAnimation)
                {
                    // Ramps in 0.1 steps with two 0.05 s waits each; with intensity 1 that is
                    // about 11 steps, roughly 1.1 s. Random.Range(0, 100) gives 0..99, so about 91
                    // in 100 steps blink to 0 before the level is restored.
                    for (float t = 0f; t <= Terminal.m_InitialIntensity; t += 0.1f)
                    {
                        Terminal.Light.intensity = t;
                        yield return new WaitForSeconds(0.05f);

                        if (UnityEngine.Random.Range(0, 100) <= 90)
                        {
                            Terminal.Light.intensity = 0;
                        }

                        yield return new WaitForSeconds(0.05f);

                        Terminal.Light.intensity = t;
                    }

                    yield return null;
                }

                // Ends exactly at the captured level, also covering a ramp that stopped short on
                // float steps or an animation that was skipped.
                Terminal.Light.intensity = Terminal.m_InitialIntensity;
            }
        }
    }
}
