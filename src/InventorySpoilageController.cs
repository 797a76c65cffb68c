/*
 * Applies spoilage to every item of the inventory found on this object or its children, updating
 * all of them each period.
 */
using UnityEngine;

[RequireComponent(typeof(IInventory))]
public class InventorySpoilageController : SpoilageControllerAbstract
{
	private IInventory m_Inventory;
	private IInventory Inventory
	{
		get { if (m_Inventory == null) return m_Inventory = GetComponentInChildren<IInventory>(); return m_Inventory; }
	}

	protected override PeriodicUpdater GetSpecificSpoilageUpdater()
	{
		return new PeriodicUpdater(
			() => AuthUpdateItemsStats(Inventory), 
			UPDATE_PERIOD
		);
	}

	protected override void AuthTurnItemToRot(Item item)
	{
		if (!HasAuthority) return;
		var itemIndex = Inventory.IndexOf(item);
		var removedItem = Inventory.AuthRemoveFullSlot(itemIndex);
		// The rot keeps the spoiled stack's count and is put back at the same index, so the slot
		// position is preserved.
		var rot = new Item(ROT_ITEM_ID, removedItem.Count);
		Inventory.AuthPut(rot, itemIndex);
	}
}
