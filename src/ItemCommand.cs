/// <summary>
/// Gives the local player one stack of item param[1]. The count defaults to the item's maximum
/// amount for that player, and an optional integer third argument overrides it, so "item Wood 5"
/// adds 5. The item is added through the inventory's AuthAdd.
/// </summary>
internal class ItemCommand : ConsoleCommand
{
    public override string Description => "item <id> - add item <id>";

    public ItemCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        Player player = console.LocalPlayer;
        PlayerInventory inventory = player.Inventory;
        Item item = new Item(param[1], 1);
        item.Count = item.GetMaxAmount(player);
        if (param.Length > 2 && int.TryParse(param[2], out var result))
        {
            item.Count = result;
        }
        inventory.AuthAdd(item);
    }
}
