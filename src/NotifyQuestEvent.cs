/*
 * Activatable terminal whose on and off states both report NonActive. The authority's NonActive
 * perform forwards _questEventID to the quest system as a QuestEvent dependency.
 */
using KeyValueStorage;
using UnityEngine;

public class NotifyQuestEvent : ActivatableTerminal
{
	[SerializeField]
	private string _questEventID;

	protected override TerminalState StateOFF
	{
		get
		{
			return TerminalState.NonActive;
		}
	}

	protected override TerminalState StateON
	{
		get
		{
			return TerminalState.NonActive;
		}
	}

	protected override void AuthPerformNonActive(UID sender)
	{
		base.AuthPerformNonActive(sender);

		QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, _questEventID, false, false);
	}
}
