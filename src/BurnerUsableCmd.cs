/*
 * Use command for a burner. It accepts an item only while the attached Burner is burning and the
 * item is Wood or roastable. It raises TooFar when the sender fails CanBeUsedBy, and it raises
 * OutOffWood instead of performing when the sender holds no Wood.
 */
using System;
using UnityEngine;

public class BurnerUsableCmd : UsableCmd
{
    private const string WoodID = "Wood";

    /// <summary>
    /// Both events start with an empty handler, so raising them with no subscribers does not throw.
    /// </summary>
    public event Action OutOffWood = () => {};

    public event Action TooFar = () => {};

    public override bool CanBeUsedWithItemBy(Player sender, Item item)
    {
        if (item == null)
            return false;
        if (!base.CanBeUsedWithItemBy(sender, item))
            return false;
        Burner component = this.GetComponent<Burner>();
        if (component != null && component.IsBurning && (component.CanBeRoasted(item) || item.id == "Wood"))
            return true;
        return false;
    }

    public override bool Use(Player sender)
    {
        // TooFar is only a notification; base.Use still runs and decides the result.
        if (!this.CanBeUsedBy(sender))
            this.TooFar();
        return base.Use(sender);
    }

    public override bool UseWithItem(Player sender, Item item)
    {
        if (!this.CanBeUsedBy(sender))
            this.TooFar();
        return base.UseWithItem(sender, item);
    }

    public override void Perform(KeyValueStorage.UID sender)
    {
        // The player is looked up by UID, and a total of zero Wood in the inventory blocks the
        // base perform.
        if (Locator.ObjectCreator.Get<Player>(sender).Inventory.CountTotal("Wood") < 1)
        {
            this.OutOffWood();
        }
        else
        {
            base.Perform(sender);
        }
    }
}
