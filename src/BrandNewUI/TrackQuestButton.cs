/*
 * Toggles tracking of the quest shown in the journal. Awake collects the button's graphics and
 * wires its click to Click. Init supplies the quest system, which SetCurrentQuest and Click read.
 * SetCurrentQuest stores the quest ID, shows the graphics only for Active quests and sets the
 * Track/UnTrack label. Click tracks the quest or clears tracking with null, then relabels.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class TrackQuestButton : MonoBehaviour
	{
		[SerializeField]
		private Text m_Text;

		[SerializeField]
		private Button m_Button;

		private MaskableGraphic[] m_Graphics;

		private QuestSystem m_QuestSystem;

		private string m_CurrentQuestID;

		private void Awake()
		{
			// Includes graphics on this object and its children, so one loop shows or hides the
			// whole button.
			m_Graphics = GetComponentsInChildren<MaskableGraphic>();
			m_Button.onClick.AddListener(Click);
		}

		public void Init(QuestSystem questSystem)
		{
			m_QuestSystem = questSystem;
		}

		public void SetCurrentQuest(Quest quest)
		{
			m_CurrentQuestID = quest.ID;

			foreach (var gr in m_Graphics)
			{
				gr.enabled = quest.QuestState == CompletionState.Active;
			}

			m_Text.text = (m_QuestSystem.TrackedQuestID == quest.ID)
						  ? "Interface:Journal:UnTrack".T()
						  : "Interface:Journal:Track".T();
		}

		public void Click()
		{
			// Clicking the quest that is already tracked clears tracking by passing null.
			if (m_CurrentQuestID == m_QuestSystem.TrackedQuestID)
			{
				m_QuestSystem.Track(null);
			}
			else
			{
				m_QuestSystem.Track(m_CurrentQuestID);
			}

			// The label is read back from the quest system after Track, so it shows the tracking
			// that actually resulted.
			m_Text.text = (m_QuestSystem.TrackedQuestID == m_CurrentQuestID) ? "Interface:Journal:UnTrack".T() : "Interface:Journal:Track".T();
		}
	}
}
