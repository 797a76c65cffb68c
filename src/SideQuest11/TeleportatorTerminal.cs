/*
 * A terminal that gives the activating player one MultiRevTeleporter inside an inventory
 * transaction and switches to NonActive when AuthAdd returns 0. The NonActive visual hides the
 * terminal's own renderer and collider and starts four guard animations at 1.25 speed. Three
 * seconds later it calls TeleportTrigger.Teleport and opens both doors.
 */
using System.Collections;
using UnityEngine;

namespace SideQuest11
{
	public class TeleportatorTerminal : Terminal
	{
		[Header("this")]
		[SerializeField]
		private Animator guard1, guard2, guard3, guard4;
		[SerializeField]
		private Animator door1, door2;
		[SerializeField]
		private TeleportTrigger teleportTrigger;

		protected override void AuthPerformActive(KeyValueStorage.UID sender)
		{
			base.AuthPerformActive(sender);
			Player player = Locator.ObjectCreator.Get<Player>(sender);
			if(player == null)
				return;

			PlayerInventory inventory = player.Inventory;
			TryTransactionWithSimple(inventory.UID, () =>
			{
				if(inventory.AuthAdd(new Item("MultiRevTeleporter", 1)) == 0)
				{
					AuthSetState(TerminalState.NonActive);
					AuthPerform();
				}
			});
		}

		protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
		{
			base.VisualPerformNonActive(sender);
			StartCoroutine(GuardsStart());
			GetComponent<Renderer>().enabled = false;
			GetComponent<Collider>().enabled = false;
		}

		private IEnumerator GuardsStart()
		{
			guard1.speed = guard2.speed = guard3.speed = guard4.speed = 1.25f;
			guard1.SetTrigger("Move");
			guard2.SetTrigger("Move");
			guard3.SetTrigger("Move");
			guard4.SetTrigger("Move");
			yield return new WaitForSeconds(3);
			// Every peer running this coroutine calls it, but Teleport returns at once where there
			// is no authority.
			teleportTrigger.Teleport();
			door1.SetTrigger("Open");
			door2.SetTrigger("Open");
		}
	}
}
