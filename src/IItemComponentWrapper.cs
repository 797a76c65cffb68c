/// <summary>
/// Contract that produces an ItemComponent through CreateData.
/// </summary>
public interface IItemComponentWrapper
{
	ItemComponent CreateData();
}
