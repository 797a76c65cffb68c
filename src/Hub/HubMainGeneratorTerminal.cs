/*
 * Controls the hub's power as a four-state terminal, where each state switches a fixed set of
 * linked terminals and lights. StatesRegisterCreator maps the ids PowerOff, PowerOn, Working and
 * RestartRequired to nested state objects that reach back into this terminal. On the authority,
 * entering Working activates the rooms, consoles and lights and starts the generator sound, while
 * entering RestartRequired sets them to Error or NonActive. While it holds authority it listens to
 * the hub day counter's TimeUp event. On each expiry it waits until every linked terminal is
 * initialized and then moves to RestartRequired.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Hub
{
    public class HubMainGeneratorTerminal : NewTerminal
    {
        /// <summary>
        /// Lights switched with the generator state. WaitForReady waits on each of them in turn.
        /// </summary>
        [SerializeField, Header("this")]
        private HubLight[] lights;

        [SerializeField]
        HubNavigationTerminal nvterm;

        [SerializeField]
        HubTV tv;

        [SerializeField]
        HubTorchere torchere;

        /// <summary>
        /// The room terminals are set Active on entering Working and Error on entering
        /// RestartRequired.
        /// </summary>
        [SerializeField, Header("Rooms")]
        private HubRoomTerminal m_GreenHouse;

        [SerializeField]
        private HubRoomTerminal m_Transit;

        [SerializeField]
        private HubRoomTerminal m_Fitness;

        [SerializeField]
        private HubRoomTerminal m_Recreation;

        [SerializeField]
        private HubRoomTerminal m_Cafeteria;

        /// <summary>
        /// Typed as a plain Terminal, unlike the rooms, but switched alongside them in both states.
        /// </summary>
        [SerializeField]
        private Terminal m_Administration;

        /// <summary>
        /// Set Active in Working and NonActive in RestartRequired. It has no public getter.
        /// </summary>
        [SerializeField]
        private Terminal m_ScottyActivator;
        /// <summary>
        /// Driven through its own PowerOn and PowerOff states rather than through TerminalState
        /// values.
        /// </summary>
        [SerializeField]
        private HubStationGeneratorTerminal m_hubStationGenerator;

        private MaterialColorChanger m_MaterialColorChanger;

        /// <summary>
        /// Returns a dialog key, not the displayed text.
        /// </summary>
        public override string HintText
        {
            get
            {
                return "Dialog:S12HomeSweetHome:SecondReserveReactorControls";
            }
        }

        public HubRoomTerminal GreenHouse
        {
            get
            {
                return this.m_GreenHouse;
            }
        }

        public HubRoomTerminal Transit
        {
            get
            {
                return this.m_Transit;
            }
        }

        public HubRoomTerminal Fitness
        {
            get
            {
                return this.m_Fitness;
            }
        }

        public HubRoomTerminal Recreation
        {
            get
            {
                return this.m_Recreation;
            }
        }

        public HubRoomTerminal Cafeteria
        {
            get
            {
                return this.m_Cafeteria;
            }
        }

        public Terminal Administration
        {
            get
            {
                return this.m_Administration;
            }
        }

        private HubStationGeneratorTerminal HubStationGenerator
        {
            get
            {
                return this.m_hubStationGenerator;
            }
        }

        /// <summary>
        /// Fetched from this object on first access and cached after that.
        /// </summary>
        private MaterialColorChanger MaterialColorChanger
        {
            get
            {
                return this.m_MaterialColorChanger ?? (this.m_MaterialColorChanger = base.GetComponent<MaterialColorChanger>());
            }
        }

        public override void OnAuthority(bool hasAuthority)
        {
            base.OnAuthority(hasAuthority);
            HubDayCounter hubCounter = Locator.DayNightControl.HubCounter;
            if (hasAuthority)
            {
                // If the counter has already expired while the generator is Working, the restart
                // is triggered at once instead of waiting for an event that has already fired. In
                // that case the handler is still subscribed for later expiries.
                if (State.IsEqual(WorkingState) && !hubCounter.Alive)
                {
                    this.OnTimeIsUp();
                    hubCounter.TimeUp += OnTimeIsUp;
                    return;
                }
                hubCounter.TimeUp += OnTimeIsUp;
                return;
            }
            else
            {
                // A peer that loses authority unsubscribes, so only the authority reacts to an
                // expiry.
                hubCounter.TimeUp -= OnTimeIsUp;
            }
        }

        public override void OnUninit()
        {
            base.OnUninit();
            // Unsubscribes whatever the authority, since removing a handler that was never added
            // does nothing for a C# delegate.
            Locator.DayNightControl.HubCounter.TimeUp -= OnTimeIsUp;
        }

        /// <summary>
        /// The state is not switched here directly. The coroutine first makes sure every terminal
        /// that RestartRequired addresses is initialized.
        /// </summary>
        private void OnTimeIsUp()
        {
            StartCoroutine(WaitForReady());
        }

        /// <summary>
        /// These handles look up the registry by id, so each string must equal the Id of a nested
        /// state class.
        /// </summary>
        public NewTerminal.INewTerminalState PowerOffState { get => GetStateById("PowerOff"); }
        public NewTerminal.INewTerminalState PowerOnState { get => GetStateById("PowerOn"); }
        public NewTerminal.INewTerminalState WorkingState { get => GetStateById("Working"); }
        public NewTerminal.INewTerminalState RestartRequiredState { get => GetStateById("RestartRequired"); }

        /// <summary>
        /// A new set of state objects is built on each get. Each object is keyed by its own Id, and
        /// that is what GetStateById matches against.
        /// </summary>
        protected override Dictionary<string, NewTerminal.INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var powerOff = new PowerOff(this);
                var powerOn = new PowerOn(this);
                var working = new Working(this);
                var restartRequired = new RestartRequired(this);

                return new Dictionary<string, NewTerminal.INewTerminalState>() 
                { 
                    { powerOff.Id, powerOff },
                    { powerOn.Id, powerOn },
                    { working.Id, working },
                    { restartRequired.Id, restartRequired },
                };
            }
        }

        /// <summary>
        /// Every linked field must be assigned, because the predicate reads each one on every frame
        /// until all report Initialized.
        /// </summary>
        private IEnumerator WaitForReady()
        {
            yield return new WaitUntil(() => 
            HubStationGenerator.Initialized && 
            GreenHouse.Initialized &&
            Transit.Initialized && 
            Fitness.Initialized &&
            Recreation.Initialized && 
            Cafeteria.Initialized &&
            Administration.Initialized &&
            nvterm.Initialized &&
            HubStationGenerator.Initialized &&
            m_ScottyActivator.Initialized &&
            tv.Initialized &&
            torchere.Initialized
            );
            {
                // The lights are awaited one after another. Each wait ends as soon as that light
                // is ready, so the loop finishes once the slowest light is initialized.
                HubLight[] array = lights;
                for (int i = 0; i < array.Length; i++)
                {
                    HubLight light = array[i];
                    yield return new WaitUntil(() => light.Initialized);
                }
            }
            // Sent only after every dependency is ready, so that RestartRequired's AuthEnterState
            // reaches initialized terminals.
            CmdSetState(RestartRequiredState);
            yield break;
        }

        /// <summary>
        /// Plays the start clip, waits two seconds and then loops the work sound.
        /// </summary>
        private IEnumerator GeneratorStartCoroutine()
        {
            Sound.CmdPlay("GeneratorOn", 10f, true, false);
            yield return new WaitForSeconds(2f);
            Sound.CmdLoop("GeneratorWork", 10f);
            yield break;
        }

        /// <summary>
        /// Using the terminal in this state only shows an unavailable popup. The emission shows the
        /// error color, both on entry and on each visual refresh.
        /// </summary>
        private class PowerOff : NewTerminal.NewTerminalState<HubMainGeneratorTerminal>
        {
            public PowerOff(HubMainGeneratorTerminal terminal) : base(terminal) { }

            public override string Id => "PowerOff";

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:PowerUnavailable", 1.5f);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.MaterialColorChanger.SetEmissionColor(Terminal.TERMINAL_ERROR_COLOR);
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.MaterialColorChanger.SetEmissionColor(Terminal.TERMINAL_ERROR_COLOR);
            }
        }

        /// <summary>
        /// Using the terminal opens the BunkerActivator window for the sender, owned by this
        /// generator. Entering the state on the authority sets every light NonActive and performs
        /// it, which in HubLight fades the light in red.
        /// </summary>
        private class PowerOn : NewTerminal.NewTerminalState<HubMainGeneratorTerminal>
        {
            public PowerOn(HubMainGeneratorTerminal terminal) : base(terminal) { }

            public override string Id => "PowerOn";

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.SendCommand(new Transport.OpenWindowCmd
                {
                    Receiver = sender,
                    WindowType = BrandNewUI.WindowType.BunkerActivator,
                    WindowOwner = Terminal.UID
                });
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                foreach (var light in Terminal.lights)
                {
                    // The state command is followed by Perform, as for the Transit and torchere
                    // terminals, so each light plays its transition.
                    light.SendSetStateCmd(TerminalState.NonActive);
                    light.Perform();
                }
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.MaterialColorChanger.SetEmissionColor(Terminal.TERMINAL_NONACTIVE_COLOR);
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.MaterialColorChanger.SetEmissionColor(Terminal.TERMINAL_NONACTIVE_COLOR);
            }
        }

        /// <summary>
        /// Entering on the authority reports the S12StartGenerator quest event. It then sets the
        /// rooms, administration, navigation and Scotty activator Active, the station generator
        /// PowerOn, the TV and torchere NonActive, and the lights Active with their fade-in. Using
        /// the terminal opens the BunkerActivator window.
        /// </summary>
        private class Working : NewTerminal.NewTerminalState<HubMainGeneratorTerminal>
        {
            public Working(HubMainGeneratorTerminal terminal) : base(terminal) { }

            public override string Id => "Working";

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.SendCommand(new Transport.OpenWindowCmd
                {
                    Receiver = sender,
                    WindowType = BrandNewUI.WindowType.BunkerActivator,
                    WindowOwner = Terminal.UID
                });
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S12StartGenerator"));
                Terminal.GreenHouse.SendSetStateCmd(TerminalState.Active);
                Terminal.Transit.SendSetStateCmd(TerminalState.Active);
                // Besides the lights, Transit and the torchere are the only linked terminals that
                // are also performed here.
                Terminal.Transit.Perform();
                Terminal.Fitness.SendSetStateCmd(TerminalState.Active);
                Terminal.Recreation.SendSetStateCmd(TerminalState.Active);
                Terminal.Cafeteria.SendSetStateCmd(TerminalState.Active);
                Terminal.Administration.SendSetStateCmd(TerminalState.Active);
                Terminal.nvterm.SendSetStateCmd(TerminalState.Active);
                Terminal.HubStationGenerator.CmdSetState(Terminal.HubStationGenerator.PowerOnState);
                Terminal.m_ScottyActivator.SendSetStateCmd(TerminalState.Active);
                Terminal.tv.SendSetStateCmd(TerminalState.NonActive);
                Terminal.torchere.SendSetStateCmd(TerminalState.NonActive);
                Terminal.torchere.Perform();

                // The sound coroutine runs on the generator component itself.
                Terminal.StartCoroutine(Terminal.GeneratorStartCoroutine());

                foreach (var light in Terminal.lights)
                {
                    light.SendSetStateCmd(TerminalState.Active);
                    light.Perform();
                }
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();

                Terminal.MaterialColorChanger.SetEmissionColor(Terminal.TERMINAL_ACTIVE_COLOR);
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.MaterialColorChanger.SetEmissionColor(Terminal.TERMINAL_ACTIVE_COLOR);
            }
        }

        /// <summary>
        /// Reverses Working: the rooms, administration, navigation and torchere go to Error, and
        /// the station generator goes to PowerOff. The Scotty activator, TV and lights go to
        /// NonActive, and the lights fade in red. Using the terminal still opens the
        /// BunkerActivator window.
        /// </summary>
        private class RestartRequired : NewTerminal.NewTerminalState<HubMainGeneratorTerminal>
        {
            public RestartRequired(HubMainGeneratorTerminal terminal) : base(terminal) { }

            public override string Id => "RestartRequired";

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.SendCommand(new Transport.OpenWindowCmd
                {
                    Receiver = sender,
                    WindowType = BrandNewUI.WindowType.BunkerActivator,
                    WindowOwner = Terminal.UID
                });
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                Terminal.GreenHouse.SendSetStateCmd(TerminalState.Error);
                Terminal.Transit.SendSetStateCmd(TerminalState.Error);
                Terminal.Fitness.SendSetStateCmd(TerminalState.Error);
                Terminal.Recreation.SendSetStateCmd(TerminalState.Error);
                Terminal.Cafeteria.SendSetStateCmd(TerminalState.Error);
                Terminal.Administration.SendSetStateCmd(TerminalState.Error);
                Terminal.nvterm.SendSetStateCmd(TerminalState.Error);
                Terminal.HubStationGenerator.CmdSetState(Terminal.HubStationGenerator.PowerOffState);
                Terminal.m_ScottyActivator.SendSetStateCmd(TerminalState.NonActive);
                Terminal.tv.SendSetStateCmd(TerminalState.NonActive);
                Terminal.torchere.SendSetStateCmd(TerminalState.Error);
                Terminal.torchere.Perform();

                foreach (var light in Terminal.lights)
                {
                    light.SendSetStateCmd(TerminalState.NonActive);
                    light.Perform();
                }
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.MaterialColorChanger.SetEmissionColor(Terminal.TERMINAL_NONACTIVE_COLOR);
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.MaterialColorChanger.SetEmissionColor(Terminal.TERMINAL_NONACTIVE_COLOR);
            }
        }
    }
}
