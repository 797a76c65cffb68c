/*
 * Calls Activate on a Teleport when the authority player enters this trigger, using the Teleport
 * on the same object if none is assigned.
 */
using UnityEngine;

public class TeleportActivator : MonoBehaviour
{
	public Teleport teleport;

	private void Awake()
	{
		if (teleport == null)
		{
			teleport = GetComponent<Teleport>();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!(other.tag == "DetectionPlayer"))
		{
			Player component = other.GetComponent<Player>();
			if (!(component == null) && component.HasAuthority)
			{
				teleport.Activate();
			}
		}
	}
}
