/// <summary>
/// Read-only vegetable view with id, time, count and maximum count.
/// </summary>
public interface IVegetableReadOnly
{
	string Id { get; }

	float Time { get; }

	int Count { get; }

	int MaxCount { get; }
}
