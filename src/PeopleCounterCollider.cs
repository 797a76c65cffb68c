/*
 * Trigger relay that raises PlayerEntered or PlayerExited for living players whose collider
 * carries a Player component; the no-op defaults let the events be raised with no subscribers.
 */
using UnityEngine;
using System;

public class PeopleCounterCollider : MonoBehaviour
{
	public event Action<Player> PlayerEntered = a => { };
	public event Action<Player> PlayerExited = a => { };

	void OnTriggerEnter(Collider other)
	{
		var player = other.GetComponent<Player>();
		if (player != null && !player.Dead)
			PlayerEntered(player);
	}

	void OnTriggerExit(Collider other)
	{
		var player = other.GetComponent<Player>();
		if (player != null && !player.Dead)
			PlayerExited(player);
	}
}
