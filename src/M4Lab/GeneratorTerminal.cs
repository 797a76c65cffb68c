/*
 * Models a generator that moves from BeforeCalibrate to Calibrated when a player holding the
 * Floppydisk quest item uses it. Entering Calibrated shows a popup, consumes the item and marks
 * the Generators part of the final laboratory teleport active. In Calibrated, both visual hooks
 * start a looping work sound on the audio object and set the renderer's first material emission to
 * white, and further use only repeats the calibration text.
 */
using System.Collections.Generic;
using UnityEngine;


namespace M4Lab
{
	public class GeneratorTerminal : NewTerminal
    {
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var beforeCalibrateState = new BeforeCalibrate(this);
                var calibratedState = new Calibrated(this);
                var result = new Dictionary<string, INewTerminalState>
                {
                    { beforeCalibrateState.Id, beforeCalibrateState },
                    { calibratedState.Id,      calibratedState      },
                };

                return result;
            }
        }

        private const string FloppydiskID = "Floppydisk";
        [Header("This")]
        [SerializeField] private GameObject audioSource;
        [SerializeField] private Renderer genEmis;

        public NewTerminal.INewTerminalState BeforeCalibrateState
        {
            get { return GetStateById("BeforeCalibrate"); }
        }

        public NewTerminal.INewTerminalState CalibratedState
        {
            get { return GetStateById("Calibrated"); }
        }

        /// <summary>
        /// The hint is the same in every state, unlike the crystal and disk terminals.
        /// </summary>
        public override string HintText
		{
			get {
                return "Dialog:M3Final:CalibrateGenerators_popup";
            }
		}
		

		private class BeforeCalibrate : NewTerminalState<GeneratorTerminal>
		{
            public BeforeCalibrate(GeneratorTerminal terminal) : base(terminal)
            {
            }

            public override string Id
			{
				get {
					return "BeforeCalibrate";
                }
			}

            /// <summary>
            /// Without the item the state stays BeforeCalibrate and a refusal popup is shown; the
            /// item is left in place until Calibrated is entered.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                if (Terminal.Locator.QuestSystem.CheckQuestItem(GeneratorTerminal.FloppydiskID))
                    Terminal.AuthSetState(Terminal.CalibratedState);
                else
                    Terminal.ShowPopupViaRpc("Dialog:M3Final:CantCalibrate_text", 3f);
            }
        }

		private class Calibrated : NewTerminalState<GeneratorTerminal>
		{
            public Calibrated(GeneratorTerminal terminal) : base(terminal)
			{
			}

            public override string Id
			{
				get {
					return "Calibrated";
                }
			}

			/// <summary>
			/// Mirrors VisualEnterState, so both paths give the same running sound and white
			/// emission.
			/// </summary>
			public override void UpdateVisualState()
			{
			    base.UpdateVisualState();
                Terminal.Sound.LocalLoop(Terminal.audioSource, "GeneratorSmallWork", 10f);
				// Only the first material slot's _EmissionColor is changed; other slots keep their
				// colour.
				Terminal.genEmis.materials[0].SetColor("_EmissionColor", Color.white);
			}

			public override void AuthEnterState()
            {
                base.AuthEnterState();
                Terminal.ShowPopupViaRpc("Dialog:M3Final:Calibration_text", 3f);
                // The item is taken on the transition into Calibrated, not on later uses.
                Terminal.Locator.QuestSystem.RemoveQuestItem(GeneratorTerminal.FloppydiskID);
                Locator.FinalLaboratorySystem.SetTeleportPartActive(TeleportPart.Generators, true);
            }

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.ShowPopupViaRpc("Dialog:M3Final:Calibration_text", 3f);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.Sound.LocalLoop(Terminal.audioSource, "GeneratorSmallWork", 10f);
                Terminal.genEmis.materials[0].SetColor("_EmissionColor", Color.white);
            }
        }
    }
}
