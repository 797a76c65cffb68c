/*
 * A notebook terminal that reports a quest event and opens a computer-note window. On the
 * authority side, performing Active notifies the quest system with the configured dependency type
 * and quest ID, passing false for both flags. Use sends the player an open-window command for
 * ComputerNote only when the base Use succeeds, and returns that same result either way.
 */
using UnityEngine;
using BrandNewUI;

namespace SideQuest9
{
    public class TerminalNotebook : Terminal, INoteTerminal
    {
        [SerializeField]
        private TaskDependency.DependencyType m_DependecyType = TaskDependency.DependencyType.NONE;

        [Header("this terminal")]
        [SerializeField]
        private string m_QuestID;

        [SerializeField]
        private string m_WindowMessageID;

        public string TextWindow
        {
            get { return m_WindowMessageID; }
        }

        public string TitleWindow
        {
            get { return Popup; }
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            QuestSystem.GetInstance().NotifyEvent(m_DependecyType, m_QuestID, false, false);
        }

        public override bool Use(Player sender)
        {
            bool result = base.Use(sender);

            if (result)
            {
                sender.SendCommand(new Transport.OpenWindowCmd {WindowOwner = UID, WindowType = WindowType.ComputerNote});
            }

            return result;
        }
    }
}
