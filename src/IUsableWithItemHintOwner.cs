/// <summary>
/// Hint owner that adds per-item hint text, a show flag and a required-item test.
/// </summary>
public interface IUsableWithItemHintOwner : ISimpleHintOwner
{
	bool ShowUseWithItemHint { get; }

	string UseWithItemText(Item item);

	bool IsRequiredItem(Item item);
}
