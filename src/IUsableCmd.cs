/// <summary>
/// Extends IUsable with Auth and plain Perform calls, each taking no sender, a sender UID, or a
/// sender plus an item.
/// </summary>
public interface IUsableCmd : IUsable
{
	void AuthPerform();

	void AuthPerform(KeyValueStorage.UID sender);

	void AuthPerformWithItem(KeyValueStorage.UID sender, Item item);

	void Perform();

	void Perform(KeyValueStorage.UID sender);

	void PerformWithItem(KeyValueStorage.UID sender, Item item);
}
