/// <summary>
/// Observer side, with UpdateObserver as its single callback, which carries no data.
/// </summary>
public interface IObserver
{
	void UpdateObserver();
}
