/*
 * Gives the using player one unit of the configured item. If the player already holds it in
 * inventory, as a quest item or equipped, the player thinks the configured thought instead.
 */
using System.Linq;
using UnityEngine;


public class ItemGiver: UsableCmd
{
	[SerializeField]
    private string itemId;

    [SerializeField]
    private string thinkId;

    public override void AuthPerform(KeyValueStorage.UID sender)
    {
        base.AuthPerform(sender);
        var player = Locator.ObjectCreator.Get<Player>(sender);
        if (player == null)
            return;

        var item = new Item(itemId, 1);

        if (player.Inventory.Contains(itemId) ||
            QuestSystem.GetInstance().CheckQuestItem(itemId) ||
            player.equipment.GetAllItems().Any(i => i != null && i.id == item.id))
        {
            player.MindSystem.Think(thinkId);
            return;
        }

        player.AuthPickup(item);
    }
}
