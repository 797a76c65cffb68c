/*
 * Opens a gate when performed as Active on the authority. Open puts the gate into Error, performs
 * it, raises the S11GateUnlocked quest event and loops a door-opened bubble. Open is public, so
 * other code can call it directly.
 */
using UnityEngine;

namespace SideQuest11
{
    public class GatesTerminal : Terminal
    {
        #region Members

        [SerializeField]
        private Door gate;

        #endregion
        #region Interfaces

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            Open();
        }

        public void Open()
        {
            gate.SendSetStateCmd(TerminalState.Error);
            gate.Perform();
            Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11GateUnlocked"));

            LoopBubbles(new[] { "Dialog:Terminal:DoorOpened" });
        }

        #endregion
    }
}
