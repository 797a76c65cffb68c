/*
 * Poolable object with a UID, an id, a GameObject, an OnPush hook and Remove.
 */
using UnityEngine;

public interface IPoolObject
{
	KeyValueStorage.UID UID { get; }

	string Id { get; }

	void OnPush();

	GameObject gameObject { get; }

	void Remove();
}
