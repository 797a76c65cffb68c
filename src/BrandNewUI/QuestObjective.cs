/*
 * Shows one quest objective row. The text is localized from "Quest:{questId}:{stepId}_info", and
 * the completed icon appears if the step is done or the whole quest is completed, so a finished
 * quest shows every step as done.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class QuestObjective : MonoBehaviour
	{
		[SerializeField] private Sprite m_CompletedIcon;
		[SerializeField] private Sprite m_NotCompletedIcon;
		[SerializeField] private Text m_Text;
		[SerializeField] private Image m_Icon;

		public void SetObjective(string questId, QuestStep objective, bool questCompleted)
		{
			m_Text.text = string.Format("Quest:{0}:{1}_info", questId, objective.ID).T();
			m_Icon.sprite = (objective.IsCompleted || questCompleted) ? m_CompletedIcon : m_NotCompletedIcon;
		}
	}
}
