/*
 * Trigger that takes 1000 health from a player whose collider enters it.
 */
using UnityEngine;

public class TheKartKiller : MonoBehaviour
{
	void OnTriggerEnter(Collider other)
	{
		var player = other.GetComponentInParent<Player>();
		// Only the instance with authority over that player changes the stat; on other instances
		// entering the trigger does nothing.
		if (player != null && player.HasAuthority)
		{
			player.GetStat(StatType.Health).value -= 1000;
		}
	}
}
