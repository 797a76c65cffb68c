/*
 * Drives a two-state generator terminal whose restart powers up a basement scene. Performing the
 * terminal while Broken moves it to Restarted; entering Restarted on the authority powers the
 * security door panel, activates each listed basement light and exposition sound and starts the
 * generator audio, while clients show a popup. Performing it again once Restarted only shows an
 * already-restarted popup.
 */
using System.Collections;
using System.Collections.Generic;
using Transport;
using KeyValueStorage;
using UnityEngine;

namespace NetObjects
{
    public class WendigoBasementGenerator : NewTerminal
    {
        [SerializeField] private List<WendigoBasementLight> m_BasementLights;
        [SerializeField] private List<WendigoExpositionSound> m_ExpositionSounds;

        [SerializeField] private NewDoorControlPanel m_SecurityPostPanel;

        /// <summary>
        /// Keys rather than display text: HintText returns m_HintText, and the popups receive the
        /// two keys below.
        /// </summary>
        [SerializeField] [Header("Localization keys")]
        private string m_HintText;

        [SerializeField] private string m_WasRestartedKey;
        [SerializeField] private string m_AlreadyRestartedKey;

        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var brokenState = new Broken(this);
                var restartedState = new Restarted(this);

                return new Dictionary<string, INewTerminalState>
                {
                    {brokenState.Id, brokenState},
                    {restartedState.Id, restartedState}
                };
            }
        }

        public override string HintText => m_HintText;

        /// <summary>
        /// Looked up by id in the registered state map, so it resolves only after the entries from
        /// StatesRegisterCreator are registered.
        /// </summary>
        public INewTerminalState BrokenState => GetStateById(Broken.STATE_ID);

        public INewTerminalState RestartedState => GetStateById(Restarted.STATE_ID);

        public class Broken : NewTerminalState<WendigoBasementGenerator>
        {
            public const string STATE_ID = "Broken";

            public override string Id => STATE_ID;

            public Broken(WendigoBasementGenerator terminal) : base(terminal)
            {
            }

            /// <summary>
            /// Any accepted use in this state restarts the generator; there is no further
            /// condition.
            /// </summary>
            public override void AuthPerformState(UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.AuthSetState(Terminal.RestartedState);
            }
        }

        public class Restarted : NewTerminalState<WendigoBasementGenerator>
        {
            public const string STATE_ID = "Restarted";

            public override string Id => STATE_ID;

            public Restarted(WendigoBasementGenerator terminal) : base(terminal)
            {
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.ShowPopupLocal(Terminal.m_WasRestartedKey, 1.5f);
            }
            
            /// <summary>
            /// Runs on the authority, so each Cmd call on the panel, lights and sounds is issued
            /// once per restart; unset lists are skipped.
            /// </summary>
            public override void AuthEnterState()
            {
                base.AuthEnterState();
                
                Terminal.m_SecurityPostPanel.CmdPowerOn();

                if (Terminal.m_BasementLights != null)
                {
                    foreach (WendigoBasementLight basementLight in Terminal.m_BasementLights)
                    {
                        basementLight.CmdActivate();
                    }
                }

                if (Terminal.m_ExpositionSounds != null)
                {
                    foreach (WendigoExpositionSound expSounds in Terminal.m_ExpositionSounds)
                    {
                        expSounds.CmdStartPlaying();
                    }
                }
                    
                Terminal.StartCoroutine(CmdGeneratorStartSoundCoroutine());
            }

            /// <summary>
            /// Repeated use after the restart only informs the user; the state doesn't change.
            /// </summary>
            public override void VisualPerformState(UID sender)
            {
                base.VisualPerformState(sender);
                Terminal.ShowPopupLocal(Terminal.m_AlreadyRestartedKey, 1.5f);
            }
            
            /// <summary>
            /// Plays the start-up clip, waits 2 s, then switches to the looping running clip; with
            /// no Sound component it ends at once.
            /// </summary>
            private IEnumerator CmdGeneratorStartSoundCoroutine()
            {
                if (Terminal.Sound == null) yield break;

                Terminal.Sound.CmdPlay("GeneratorOn", 10);
                yield return new WaitForSeconds(2f);
                Terminal.Sound.CmdLoop("GeneratorWork", 10);
            }
        }
    }
}
