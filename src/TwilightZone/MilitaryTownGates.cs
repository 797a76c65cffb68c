/*
 * Gate terminal with two named states, Close and Open, registered by Id. In Close, a player
 * holding the KeyCardVapor3B quest item opens the door by driving it to Error and performing it,
 * and the terminal switches to Open. Without the card, a popup asks for it. In Open, every perform
 * only shows the gate-opened popup.
 */
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;

namespace TwilightZone
{
    public class MilitaryTownGates : NewTerminal
    {
        public override string HintText => "Terminal:DoorTerminal";

        /// <summary>
        /// Looked up by the same Id strings that the state classes return, so the two must match.
        /// </summary>
        public INewTerminalState CloseState => GetStateById("Close");
        public INewTerminalState OpenState => GetStateById("Open");

        [SerializeField] private Door gate;
        

        /// <summary>
        /// Builds a new dictionary holding both states every time it is read.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var close = new Close(this);
                var open = new Open(this);

                var states = new Dictionary<string, INewTerminalState>
                {
                    {close.Id, close},
                    {open.Id, open}
                };
                return states;
            }
        }


        private class Close : NewTerminalState<MilitaryTownGates>
        {
            public Close(MilitaryTownGates terminal) : base(terminal)
            {
            }

            public override string Id => "Close";


            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);

                // The card is only checked, never removed.
                if (Terminal.Locator.QuestSystem.CheckQuestItem("KeyCardVapor3B"))
                {
                    Terminal.gate.SendSetStateCmd(TerminalState.Error);
                    Terminal.gate.Perform(sender);
                    // The switch uses the state object from OpenState rather than an enum value.
                    Terminal.AuthSetState(Terminal.OpenState);
                }
                else
                {
                    Terminal.ShowPopupViaRpc("Dialog:M3MilitaryTown:GateTerminal_InsertCart",1.5f);
                }
            }
        }
        
        private class Open : NewTerminalState<MilitaryTownGates>
        {
            public Open(MilitaryTownGates terminal) : base(terminal)
            {
            }

            public override string Id => "Open";


            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                // Open has no other effect, so performing again only repeats this popup.
                Terminal.ShowPopupViaRpc("Dialog:M3MilitaryTown:GateTerminal_GateOpened", 1.5f);

            }
        }
    }
}
