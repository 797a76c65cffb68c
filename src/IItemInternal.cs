/// <summary>
/// Contract with a single OnChanged callback that takes no arguments.
/// </summary>
public interface IItemInternal
{
	void OnChanged();
}
