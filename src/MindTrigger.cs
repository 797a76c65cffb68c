/*
 * When a living player with authority enters, starts the configured thought and disables the
 * collider so it does not fire again.
 */
using UnityEngine;

public class MindTrigger : MonoBehaviour
{
	public string m_MindID;

	private void OnTriggerEnter(Collider other)
	{
		if (m_MindID == null)
		{
			return;
		}

		var player = other.GetComponent<Player>();
		if (player == null || player.Dead || !player.HasAuthority)
		{
			return;
		}

		player.MindSystem.Think(m_MindID, player);
		
		GetComponent<Collider>().enabled = false;
	}
}
