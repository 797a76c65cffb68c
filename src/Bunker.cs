/*
 * Trigger volume that tells a player when it enters or leaves a bunker. Every copy of the player
 * stops or restarts its breath effect. Only the copy that holds authority tells its creatures and
 * switches its environment to Hub, Bunker or Outside.
 */
using NetObjects;
using UnityEngine;

public class Bunker : NetBehaviourWithoutData
{
	public Transform gridAnchor;

	public bool isHub;

	public bool isLaboratory;

	private void OnTriggerEnter(Collider other)
	{
		// Colliders tagged DetectionPlayer are ignored; only the player's other colliders drive
		// these events.
		if (other.tag != "DetectionPlayer")
		{
			Player component = other.GetComponent<Player>();
			if (!(component == null))
			{
				component.breath.Stop();
				if (component.HasAuthority)
				{
					PlayerCreatures creatures = component.Creatures;
					if (creatures != null)
					{
						creatures.EnterBunker();
					}
					component.AuthChangeEnvironment(isHub ? PlayerEnv.Hub : PlayerEnv.Bunker);
				}
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.tag != "DetectionPlayer")
		{
			Player component = other.GetComponent<Player>();
			if (!(component == null))
			{
				component.breath.Play();
				if (component.HasAuthority)
				{
					PlayerCreatures creatures = component.Creatures;
					if (creatures != null)
					{
						creatures.LeaveBunker();
					}
					component.AuthChangeEnvironment(PlayerEnv.Outside);
				}
			}
		}
	}
}
