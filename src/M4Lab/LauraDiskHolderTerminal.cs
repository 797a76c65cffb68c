/*
 * Models a disk holder that goes from BeforeInstall to Installed when a player holding the
 * LauraDiskIntellect quest item uses it, first passing that player's UID to the linked
 * TurretFinal. Entering Installed shows a popup, consumes the item and marks the Electronics part
 * of the final laboratory teleport active. Both visual hooks of Installed hide cmd1 and show cmd2,
 * and later use only repeats the install text.
 */
using System.Collections.Generic;
using UnityEngine;


namespace M4Lab
{
	public class LauraDiskHolderTerminal : NewTerminal
    {
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get {
                var beforeInstallState = new BeforeInstall(this);
                var installedState = new Installed(this);
				var result = new Dictionary<string, INewTerminalState>
				{
					{ beforeInstallState.Id, beforeInstallState },
					{ installedState.Id,    installedState    },
                };
                
                return result;
            }
        }

        private const string LauraDiskID = "LauraDiskIntellect";
        [SerializeField][Header("This")] private GameObject cmd1;
        [SerializeField] private GameObject cmd2;
        [SerializeField] private TurretFinal turret;
        public INewTerminalState BeforeInstallState { get { return GetStateById("BeforeInstall"); } }
        public INewTerminalState InstalledState { get { return GetStateById("Installed"); } }

        /// <summary>
        /// Ignores the state: holding the disk gives the install hint, and anything else gives the
        /// turret-connection hint.
        /// </summary>
        public override string HintText
        {
            get
            {
                if (Locator.QuestSystem.CheckQuestItem(LauraDiskID))
                    return "Dialog:M3Final:InstallLaura_popup";

                return "Dialog:M3Final:TurretConnection_popup";
            }
        }


		private class BeforeInstall : NewTerminalState<LauraDiskHolderTerminal>
		{
            public BeforeInstall(LauraDiskHolderTerminal terminal) : base(terminal)
            {
            }

            public override string Id
			{
				get {
					return "BeforeInstall";
                }
			}

            /// <summary>
            /// The item is only checked here, and Installed's AuthEnterState removes it. Without
            /// the item the state stays BeforeInstall and the turret-connection text is shown.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                if (Terminal.Locator.QuestSystem.CheckQuestItem(LauraDiskID))
                {
                    // The turret gets the using player's UID before the state changes.
                    Terminal.turret.CmdSetSender(sender);
                    Terminal.AuthSetState(Terminal.InstalledState);
                }
                else
                    Terminal.ShowPopupViaRpc("Dialog:M3Final:TurretConnection_text", 3f);
            }
        }

		private class Installed : NewTerminalState<LauraDiskHolderTerminal>
		{
            public Installed(LauraDiskHolderTerminal terminal) : base(terminal)
            {
            }

            public override string Id
			{
				get {
					return "Installed";
                }
			}

            /// <summary>
            /// Same object swap as VisualEnterState, so both paths end with cmd1 hidden and cmd2
            /// shown.
            /// </summary>
            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.cmd1.SetActive(false);
                Terminal.cmd2.SetActive(true);
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                Terminal.ShowPopupViaRpc("Dialog:M3Final:InstallLaura_text", 3f);
                Terminal.Locator.QuestSystem.RemoveQuestItem(LauraDiskID);
                // Marks Electronics, while the crystal and generator terminals mark their own
                // parts.
                Locator.FinalLaboratorySystem.SetTeleportPartActive(TeleportPart.Electronics, true);
            }

            /// <summary>
            /// Later uses only repeat the install text; the turret is not given a new sender.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.ShowPopupViaRpc("Dialog:M3Final:InstallLaura_text", 3f);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.cmd1.SetActive(false);
                Terminal.cmd2.SetActive(true);
            }
        }
    }
}
