/*
 * Two-state power supply that restarts the main generator. Using it while PowerOff sets the main
 * generator to PowerOn, plays the start sound followed by a looping small-generator sound, shows a
 * restarted popup and switches itself to PowerOn. Using it while PowerOn only shows a not-required
 * popup. The emission shows the error color when off and the active color when on.
 */
using System.Collections;
using System.Collections.Generic;


namespace Hub
{
    using UnityEngine;
    public class HubPowerSuplyTerminal : NewTerminal
    {
        [SerializeField, Header("this")]
        private HubMainGeneratorTerminal mainTerminal;

        private MaterialColorChanger m_MaterialColorChanger;

        public override string HintText
        {
            get
            {
                return "Dialog:S12HomeSweetHome:RestartTheGenerator";
            }
        }

        private MaterialColorChanger MaterialColorChanger
        {
            get
            {
                return this.m_MaterialColorChanger ?? (this.m_MaterialColorChanger = GetComponent<MaterialColorChanger>());
            }
        }


        /// <summary>
        /// The nested class names differ from their Ids. Only the Ids are the keys that
        /// PowerOffState and PowerOnState look up.
        /// </summary>
        protected override Dictionary<string, NewTerminal.INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var powerOff = new PowenOff(this);
                var powerOn = new PowenOn(this);

                return new Dictionary<string, NewTerminal.INewTerminalState>()
                {
                    { powerOff.Id, powerOff },
                    { powerOn.Id, powerOn },
                };
            }
        }

        public NewTerminal.INewTerminalState PowerOffState { get => GetStateById("PowerOff"); }
        public NewTerminal.INewTerminalState PowerOnState { get => GetStateById("PowerOn"); }

        /// <summary>
        /// Plays the start clip, waits two seconds and then loops GeneratorSmallWork. It runs as a
        /// coroutine on this component.
        /// </summary>
        private IEnumerator GeneratorStart()
        {
            Sound.CmdPlay("GeneratorOn", 10f, true, false);
            yield return new WaitForSeconds(2f);
            Sound.CmdLoop("GeneratorSmallWork", 10f);
            yield break;
        }

        private class PowenOff : NewTerminal.NewTerminalState<HubPowerSuplyTerminal>
        {
            public PowenOff(HubPowerSuplyTerminal terminal) : base(terminal) { }

            public override string Id => "PowerOff";

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                // The main generator's PowerOn state only sets its lights NonActive. The rooms are
                // set Active only when the generator enters Working.
                Terminal.mainTerminal.CmdSetState(Terminal.mainTerminal.PowerOnState);

                Terminal.StartCoroutine(Terminal.GeneratorStart());

                Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:GeneratorRestarted", 1.5f);

                // Switching itself last means a second use lands in PowenOn and shows the popup
                // instead of restarting again.
                Terminal.AuthSetState(Terminal.PowerOnState);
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

        private class PowenOn : NewTerminal.NewTerminalState<HubPowerSuplyTerminal>
        {
            public PowenOn(HubPowerSuplyTerminal terminal) : base(terminal) { }

            public override string Id => "PowerOn";

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);

                Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:RestartNotRequired", 1.5f);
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
    }
}
