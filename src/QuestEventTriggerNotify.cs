/*
 * On the authority, each entry by a collider carrying a Player reports the configured quest event
 * type and ID to the quest system.
 */
using NetObjects;
using UnityEngine;

public class QuestEventTriggerNotify : NetBehaviourWithoutData
{
	[SerializeField]
	private TaskDependency.DependencyType m_QuestEventType;
	[SerializeField]
	private string m_QuestEventID;

	private void OnTriggerEnter(Collider other)
	{
		if(!HasAuthority)
		{
			return;
		}

		if (other.gameObject.GetComponent<Player>() == null)
		{
			return;
		}

		QuestSystem.GetInstance().NotifyEvent(m_QuestEventType, m_QuestEventID, false, false);
	}
}
