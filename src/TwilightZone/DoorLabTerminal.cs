/*
 * Laboratory door terminal built on the state-map NewTerminal with a single Active state.
 * Performing it checks for the LaboratoryKeyCard quest item. With the card, the sender gets a
 * black screen and is teleported to the laboratory one second later, through a coroutine run on a
 * lazily created JobMaker. Without it, a popup is shown and the M4FailedEnter quest event is sent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TwilightZone
{
    public class DoorLabTerminal : NewTerminal
    {
        private JobMaker m_Jober;

        /// <summary>
        /// Created on first use with the game object's name as owner, then reused for later
        /// teleports.
        /// </summary>
        private JobMaker Jober => m_Jober ?? (m_Jober = JobMaker.CreateJobMakerWithOwner(gameObject.name));

        /// <summary>
        /// Looked up by the same "Active" Id that the state class returns.
        /// </summary>
        public INewTerminalState ActiveState => GetStateById("Active");


        /// <summary>
        /// Builds a new dictionary, keyed by each state's Id, every time the property is read.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var active = new Active(this);

                var states = new Dictionary<string, INewTerminalState>
                {
                    {active.Id, active}
                };
                return states;
            }
        }
        

        private IEnumerator Teleporting(KeyValueStorage.UID player)
        {
            SendCommand<Transport.OpenWindowCmd>(
                new Transport.OpenWindowCmd
                {
                    WindowType = BrandNewUI.WindowType.BlackScreen,
                    Receiver = (uint) player
                });
            
            // The black screen is sent first, and the teleport follows after one second.
            yield return new WaitForSeconds(1);

            Locator.FinalLaboratorySystem.TeleportToLaboratory(player);
        }


        private class Active : NewTerminalState<DoorLabTerminal>
        {
            public Active(DoorLabTerminal terminal) : base(terminal)
            {
            }

            public override string Id => "Active";

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);

                if (Locator.QuestSystem.CheckQuestItem("LaboratoryKeyCard"))
                {
                    // The coroutine is started on the JobMaker rather than on the terminal itself.
                    Terminal.Jober.StartCoroutine(Terminal.Teleporting(sender));
                }
                else
                {
                    Terminal.ShowPopupViaRpc("Dialog:M3ComplexEntrance:LabIsClosed_popup", 1.5f);
                    Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M4FailedEnter"));
                }



            }
        }

    }
}
