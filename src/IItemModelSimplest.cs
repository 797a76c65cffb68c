/// <summary>
/// Base item model contract that exposes only an Item.
/// </summary>
public interface IItemModelSimplest
{
	Item Item { get; }
}
