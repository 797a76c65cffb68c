/*
 * Trigger zone that switches players between the summer and outside environments. Entering stops
 * the player's breath effect and exit plays it again, on every peer that sees the collision. Only
 * the peer with authority over the player changes the environment, to Summer on entry and Outside
 * on exit.
 */
using System;
using KeyValueStorage;
using Transport;
using UnityEngine;
using Random = UnityEngine.Random;
using UID = KeyValueStorage.UID;

namespace NetObjects
{
	public class SummerTrigger : NetBehaviourWithoutData
	{
        void OnTriggerEnter(Collider other)
        {
            // Colliders tagged "DetectionPlayer" are skipped, so only the player's own collider
            // toggles the zone.
            if(other.tag == "DetectionPlayer")
                return;

            Player player = other.GetComponent<Player>();
            if (player == null)
                return;
            player.breath.Stop();
            if (!player.HasAuthority)
                return;
            player.AuthChangeEnvironment(PlayerEnv.Summer);
        }

        void OnTriggerExit(Collider other)
		{
            if (other.tag == "DetectionPlayer")
                return;

            Player player = other.GetComponent<Player>();
			if (player == null)
				return;
            player.breath.Play();
            if (!player.HasAuthority)
                return;
            player.AuthChangeEnvironment(PlayerEnv.Outside);
        }
	}
}
