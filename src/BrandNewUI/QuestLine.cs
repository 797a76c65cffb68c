/*
 * Represents one entry in the quest list. SetQuest stores the quest ID, shows the title localized
 * from the key "Quest:{id}_title", hides the tracking dot for completed quests and colours the
 * title by completion. Tracked recolours the dot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class QuestLine : OutlineSelectable
    {
        [SerializeField] private Text m_Title;
        [SerializeField] private Image m_Point;
        [SerializeField] private Color m_TrackedPointColor;
        [SerializeField] private Color m_UntrackedPointColor;
        [SerializeField] private Color m_ActiveColor;
        [SerializeField] private Color m_CompletedColor;

        private bool m_Tracked;

        public string QuestID { get; private set; }

        public bool Tracked
        {
            get
            {
                return m_Tracked;
            }

            set
            {
                // The colour is set even when the dot is hidden; QuestsTab assigns Tracked after
                // SetQuest on every refresh.
                m_Tracked = value;
                m_Point.color = m_Tracked ? m_TrackedPointColor : m_UntrackedPointColor;
            }
        }

        public void SetQuest(Quest quest)
        {
            // Any state other than Completed counts as active for the dot and the title colour.
            bool completed = quest.QuestState == CompletionState.Completed;
            QuestID = quest.ID;
            m_Title.text = string.Format("Quest:{0}_title", QuestID).T();
            m_Point.enabled = !completed;
            m_Title.color = completed ? m_CompletedColor : m_ActiveColor;
        }
    }
}
