/*
 * Opens a door when performed while Active. It reports the S12OpenGate quest event, drives the
 * door into Error and performs it with the same sender, then settles itself in NonActive. Both
 * visual handlers loop a dialog bubble.
 */
using UnityEngine;

namespace Hub
{
    public class HubGateTerminal : Terminal
    {
        [SerializeField]
        [Header("this")]
        private Door gate;

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, "S12OpenGate");
            // The door receives its Error state before Perform, passing the sender through.
            gate.SendSetStateCmd(TerminalState.Error);
            gate.Perform(sender);

            AuthSetState(TerminalState.NonActive);
            AuthPerform();
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
                    
            LoopBubbles(new []{"Dialog:S12HomeSweetHome:TheGateOpening"},-1f);
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubbles(new[] {"Dialog:S12HomeSweetHome:TheGateIsOpen"}, -1f);
        }
    }
}
