/*
 * One-shot trigger: on the authority, the first Player to enter gets one of two thoughts, chosen
 * by whether their inventory contains scrap, and then the trigger removes itself.
 */
using NetObjects;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ScrapMindTrigger : NetBehaviourWithoutData
{
	[SerializeField]
	private string m_ScrapYesMindID;
	[SerializeField]
	private string m_ScrapNoMindID;

	private const string ScrapID = "Scrap";

	private void OnTriggerEnter(Collider other)
	{
		if (!HasAuthority)
		{
			return;
		}

		Player player = other.gameObject.GetComponent<Player>();

		if (player == null)
		{
			return;
		}

        player.MindSystem.Think(player.Inventory.Contains(ScrapID) ? m_ScrapYesMindID : m_ScrapNoMindID, true);
        Remove();
	}
}
