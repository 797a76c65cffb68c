/*
 * Models a two-state interaction point that goes from WithoutCrystal to WithCrystal when a player
 * who holds the PortalCrystalSample quest item uses it. Each state class reaches back into the
 * owning terminal through Terminal. The states are keyed by their Id strings, and the state
 * properties and the HintText switch look them up by the same literal text. Entering WithCrystal
 * consumes the item and marks the Crystal part of the final laboratory teleport active, and both
 * visual hooks of that state show the crystal object and turn on its light.
 */
using System.Collections.Generic;
using UnityEngine;


namespace M4Lab
{
	public class CrystalTerminal : NewTerminal
	{
        /// <summary>
        /// Keys come from each state's Id, so renaming a state means changing the literals in
        /// WithoutCrystalState, WithCrystalState and HintText too, or those lookups no longer
        /// match.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get {
                var withoutCrystalState = new WithoutCrystal(this);
                var withCrystalState = new WithCrystal(this);
				var result = new Dictionary<string, INewTerminalState>
				{
					{ withoutCrystalState.Id, withoutCrystalState },
					{ withCrystalState.Id,    withCrystalState    },
                };
                
                return result;
            }
        }

        private const string CrystalID = "PortalCrystalSample";
        [Header("This")]
        [SerializeField] private GameObject crystal;
        [SerializeField] private Light light;
        public INewTerminalState WithoutCrystalState { get { return GetStateById("WithoutCrystal"); } }
        public INewTerminalState WithCrystalState { get { return GetStateById("WithCrystal"); } }

        public override string HintText
        {
            get
            {
                // WithoutCrystal with the item held gives the add-crystal hint, and without it the
                // switch breaks out to the check-crystals hint below. WithCrystal always gives the
                // add-crystal hint, and any other state defers to the base text.
                switch (State.Id)
                {
                    case "WithoutCrystal":
                        if (Locator.QuestSystem.CheckQuestItem(CrystalID))
                            return "Dialog:M3Final:AddPortalCrystal_popup";
                        break;
                    case "WithCrystal":
                        return "Dialog:M3Final:AddPortalCrystal_popup";
                    default:
                        return base.HintText;
                }
                return "Dialog:M3Final:CheckPortalCrystals_popup";
            }
        }


		private class WithoutCrystal : NewTerminalState<CrystalTerminal>
		{
            public WithoutCrystal(CrystalTerminal terminal) : base(terminal)
            {
            }

            public override string Id
			{
				get {
					return "WithoutCrystal";
                }
			}

			/// <summary>
			/// The item is only checked here, not removed; WithCrystal's AuthEnterState removes it
			/// after the switch.
			/// </summary>
			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
                base.AuthPerformState(sender);
                if (Terminal.Locator.QuestSystem.CheckQuestItem(CrystalID))
                    Terminal.AuthSetState(Terminal.WithCrystalState);
                else
                    Terminal.ShowPopupViaRpc("Dialog:M3Final:CheckPortalCrystals_text", 3f);
            }
		}

		private class WithCrystal : NewTerminalState<CrystalTerminal>
		{
            public WithCrystal(CrystalTerminal terminal) : base(terminal)
            {
            }

            public override string Id
			{
				get {
					return "WithCrystal";
                }
			}

			/// <summary>
			/// Sets the same visuals as VisualEnterState, so the crystal and light appear on both
			/// paths.
			/// </summary>
			public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.crystal.SetActive(true);
                Terminal.light.enabled = true;
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                Terminal.ShowPopupViaRpc("Dialog:M3Final:AddPortalCrystal_text", 3f);
                Terminal.Locator.QuestSystem.RemoveQuestItem(CrystalID);
                Locator.FinalLaboratorySystem.SetTeleportPartActive(TeleportPart.Crystal, true);
            }

            /// <summary>
            /// Later uses only repeat the text; the item is not checked again.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.ShowPopupViaRpc("Dialog:M3Final:AddPortalCrystal_text", 3f);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.crystal.SetActive(true);
                Terminal.light.enabled = true;
            }
        }
	}
}
