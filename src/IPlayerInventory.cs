/// <summary>
/// Player inventory that adds an active item and a settable ushort active slot.
/// </summary>
public interface IPlayerInventory : IInventory, System.Collections.Generic.IEnumerable<Item>, System.Collections.IEnumerable
{
	Item Active { get; }

	ushort ActiveSlot { get; set; }
}
