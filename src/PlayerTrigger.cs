/*
 * Raises PlayerEntered for each Player entering the trigger; the empty default delegate avoids
 * null checks.
 */
using System;
using UnityEngine;

public class PlayerTrigger : MonoBehaviour
{
	public event Action<Player> PlayerEntered = delegate
	{
	};

	public void OnTriggerEnter(Collider other)
	{
		Player component = other.GetComponent<Player>();
		if (component != null)
		{
			this.PlayerEntered(component);
		}
	}
}
