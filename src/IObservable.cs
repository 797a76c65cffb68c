/// <summary>
/// Subject side of an observer pattern that adds, removes and notifies IObserver instances.
/// </summary>
public interface IObservable
{
	void AddObserver(IObserver observer);

	void RemoveObserver(IObserver observer);

	void NotifyObservers();
}
