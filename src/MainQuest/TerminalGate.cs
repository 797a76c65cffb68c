/*
 * Bridge gate terminal that waits on quest progress. In NonActive it becomes Active only once the
 * ActivateTheHydraRadioStation task of IRIS816Flight is completed. Performing it in Active opens
 * the door, reports BridgeGatesOpened and leaves the terminal in Error. The visual handlers loop
 * bubbles, and the Error visual also plays a terminal sound.
 */
using BrandNewUI;
using UnityEngine;

namespace MainQuest
{
    public class TerminalGate : Terminal
    {
        [SerializeField]
        [Header("This terminal")]
        private Door m_Door;
        
        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, "BridgeGatesOpened");
            m_Door.SendSetStateCmd(TerminalState.Error);
            m_Door.Perform(sender);
            

            // Unlike the NonActive path, no AuthPerform follows this state change.
            AuthSetState(TerminalState.Error);
        }


        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubbles(dmz, -1f);
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            Sound.CmdPlay("TerminalAction", 10f);
            LoopBubbles(dmz, -1f);
        }

        protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformNonActive(sender);
            // While the task is incomplete the terminal stays NonActive and nothing else happens.
            if (QuestSystem.GetInstance().IsTaskCompleted("IRIS816Flight", "ActivateTheHydraRadioStation"))
            {
                AuthSetState(TerminalState.Active);
                AuthPerform();
            }
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubbles(m_NonActive, -1f);
        }
    }
}
