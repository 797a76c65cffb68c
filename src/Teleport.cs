/*
 * Moves the local player to a destination behind a black screen and reports configured quest
 * events. The collider starts disabled, and only Activate enables it; TeleportActivator calls
 * Activate when the authority player touches it. Entering the collider disables it again, so each
 * activation gives one teleport. The move runs as a coroutine on a JobMaker after a 0.8 second
 * wait, then resets fall velocity and the camera before the black screen closes.
 */
using System.Collections;
using BrandNewUI;
using NetObjects;
using UnityEngine;

[RequireComponent(typeof(NetSubIdentityId))]
[DisallowMultipleComponent]
public class Teleport : NetBehaviourWithoutData
{
	public Transform m_Destination;

	public string[] m_TasksId;

	/// <summary>
	/// Parallel to m_TasksId: entry i is the dependency type for task i, so this array must be at
	/// least as long.
	/// </summary>
	public TaskDependency.DependencyType[] m_DependecyTypes;

	protected JobMaker m_Jober;

	private Collider m_Collider;

	protected Player m_Player;

	/// <summary>
	/// Created on first use and named after this object.
	/// </summary>
	protected JobMaker Jober => m_Jober ?? (m_Jober = JobMaker.CreateJobMakerWithOwner(base.name));

	private Collider Collider => m_Collider ?? (m_Collider = GetComponent<Collider>());

	private void Awake()
	{
		Collider.enabled = false;
	}

	public void Activate()
	{
		Collider.enabled = true;
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!(other.tag == "DetectionPlayer"))
		{
			Player player = other.GetComponent<Player>();
			if (!(player == null) && player.HasAuthority)
			{
				m_Player = player;
				// Disabled at once, so a second overlap during the wait cannot start another
				// teleport.
				Collider.enabled = false;
				m_Player.Windows.OpenOrQueueWindow(WindowType.BlackScreen);
				Jober.StartCoroutine(TeleportPlayer());
			}
		}
	}

	protected virtual IEnumerator TeleportPlayer()
	{
		// The black screen is requested before this wait, and the player moves only after it ends.
		yield return new WaitForSeconds(0.8f);
        m_Player.transform.position = m_Destination.position;
        m_Player.Control.ResetFallVelocity();
		CheckQuestsTriggers();
        if (CameraMovement.instance != null)
            CameraMovement.instance.ResetPosition();
        m_Player.Windows.CloseOrQueueWindow(WindowType.BlackScreen);
		OnTeleportedWithAuthority(m_Player);
	}

	protected virtual void OnTeleportedWithAuthority(Player player)
	{
	}

	protected void CheckQuestsTriggers()
	{
		for (int i = 0; i < m_TasksId.Length; i++)
		{
			// Entries with an empty id or a NONE type are logged and skipped.
			if (!string.IsNullOrEmpty(m_TasksId[i]) && m_DependecyTypes[i] != TaskDependency.DependencyType.NONE)
			{
				Locator.QuestSystem.NotifyEvent(m_DependecyTypes[i], m_TasksId[i], false, false);
			}
			else
			{
				Debug.Log("Cannot Notify QuestSystem, QuestID is null or TaskDependency is None");
			}
		}
	}
}
