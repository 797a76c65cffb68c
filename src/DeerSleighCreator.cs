/*
 * Adds one item use to a tamed creature. Using the matching item builds a sleigh behind the
 * creature. Once that building is initialised inside a transaction, it is set as the follower of
 * the player's current creature. The matching item id is also reported as required, and its use
 * text is returned.
 */
using UnityEngine;

public class DeerSleighCreator : NetObjects.TamedCreatureUsable 
{
    public override void AuthPerformWithItem(KeyValueStorage.UID sender, Item item)
    {
        // The base behaviour runs for every item; the sleigh logic is added only for the matching
        // id.
        base.AuthPerformWithItem(sender, item);
        if (item != null && item.id == "SleighCreator")
        {
            UseWithSleigh(Locator.ObjectCreator.Get<Player>(sender), item);
        }
    }

    void UseWithSleigh(Player player, Item item)
    {
        if (item.id != "SleighCreator")
        {
            return;
        }

        // `forward` has unit length, so the sleigh is placed one unit behind the creature.
        var point = Creature.Position - Creature.transform.forward;
        var buildingName = "Sleigh";
        // If `sender` does not resolve to a player, the null-conditional skips the build entirely.
        player
            ?.Buildings
            .AuthBuildDirect(buildingName, point, Quaternion.identity, (b) =>
            {
                // A null building or one without a valid UID cannot be linked, so the failure is
                // logged and nothing else happens.
                if (b == null || !b.UID.IsValid)
                {
                    Debug.LogError("Can't build " + (b == null ? buildingName : b.UID.ToString()));
                    return;
                }

                // Initialises the new building inside a transaction; the follower link is made in
                // the callback and the transaction is finished after it.
                Locator.ObjectCreator.TryTransactionWithInit(new System.Collections.Generic.List<KeyValueStorage.UID>() { b.UID },
                    (identity, key) =>
                    {
                        // With no identity the callback returns without calling
                        // `FinishTransaction`.
                        if (identity == null)
                            return;
                        
                        player.Creatures.AuthSetFollowerForCurrentCreature(b.UID);
                        Locator.ObjectCreator.FinishTransaction(key);
                    }, null);
            });
    }

    public override string UseWithItemText(Item item)
    {
        if (item?.id == "SleighCreator")
        {
            return "Item:SleighCreator";
        }
        return base.UseWithItemText(item);
    }

    public override bool IsRequiredItem(Item item)
    {
        return base.IsRequiredItem(item) || item?.id == "SleighCreator";
    }
}
