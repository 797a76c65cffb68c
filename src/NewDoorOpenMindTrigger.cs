/*
 * Hooks the sibling NewDoor's DoorOpened event from Awake to OnDestroy and, on each opening, sends
 * a one-time think command with m_MindId to every player inside m_MindCollider.
 */
using NetObjects;
using UnityEngine;

public class NewDoorOpenMindTrigger : MonoBehaviour
{
	[SerializeField]
	private BoxCollider m_MindCollider;
	[SerializeField]
	private string m_MindId;
	private NewDoor m_Door;

	private NewDoor Door => m_Door ?? (m_Door = GetComponent<NewDoor>());

	public void Awake()
	{
		Door.DoorOpened += TriggerMind;
	}

	public void OnDestroy()
	{
		Door.DoorOpened -= TriggerMind;
	}

	public void TriggerMind()
	{
		foreach (Player player in m_MindCollider.GetObjectsInArea<Player>(LayerMask.GetMask("Player")))
		{
			player?.SendCommand(new Transport.ThinkCmdMsg
			{
				Once = true,
				ThinkId = m_MindId
			});
		}
	}
}
