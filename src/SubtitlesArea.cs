/*
 * Trigger area that stores the locally controlled, living player inside it as LocalPlayer and
 * clears it when that player leaves.
 */
using UnityEngine;

public class SubtitlesArea : MonoBehaviour
{
	public Player LocalPlayer { get; private set; }

	void OnTriggerEnter(Collider other)
	{
		var player = other.GetComponent<Player>();
		if (player == null || player.Dead || !player.HasAuthority)
		{
			return;
		}
		LocalPlayer = player;
	}

	void OnTriggerExit(Collider other)
	{
		var player = other.GetComponent<Player>();
		if (player == null)
		{
			// On exit, parent objects are also searched for the Player.
			player = other.GetComponentInParent<Player>();
		}
		if (player == null || !player.HasAuthority)
		{
			return;
		}
		LocalPlayer = null;
	}
}
