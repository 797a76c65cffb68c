/*
 * Tells the local client to send a visibility update each time the authoritative player has moved
 * at least 5 units since the last update.
 */
using NetObjects;
using UnityEngine;

public class PlayerVisibilityUpdater : NetBehaviourWithoutData
{
	private const float m_UpdateDelta = 5f;

	private Vector3 m_LastPosition;

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		m_LastPosition = base.transform.position;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		// 25 is the squared threshold, so a move of 3 units (9) sends nothing while a move of 5
		// units (25) does.
		if (HasAuthority && !((base.transform.position - m_LastPosition).sqrMagnitude < 25f))
		{
			m_LastPosition = base.transform.position;
			LocalClient.SendPlayerVisibilityUpdate();
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(base.transform.position, m_LastPosition);
	}
}
