using System.Collections;
using NetObjects;
using UnityEngine;

[DisallowMultipleComponent]
public abstract class PoolObject<T> : NetBehaviour<T>, IPoolObject where T : NetData, new()
{
    /// <summary>
    /// Serialized field; Id exposes it to the pool through IPoolObject.
    /// </summary>
    public string id;

    public string Id { get { return id; } }

    [System.Obsolete]
    public void OnPop()
    {
        // obsolete
    }

    [System.Obsolete]
    public void OnPush()
    {
        // obsolete
    }

    /// <summary>
    /// Explicit implementation routes the interface member to this component's gameObject.
    /// </summary>
    GameObject IPoolObject.gameObject { get { return gameObject; } }
}

/// <summary>
/// Base of the pooled objects that carry no network data (effects, sounds, pop-ups); Pool pops and
/// pushes them by id.
/// </summary>
public class PoolObject : MonoBehaviour, IPoolObject
{
    public string id;

    public string Id { get { return id; } }

    /// <summary>
    /// Not a networked object, so it has no UID.
    /// </summary>
    public KeyValueStorage.UID UID { get { return KeyValueStorage.UID.Invalid; } }

    public virtual void OnPop(bool autoActivate = true)
    {
        if (autoActivate)
            gameObject.SetActive(true);
    }

    public virtual void OnPush()
    {
    }

    public void Remove()
    {
        Pool.Push(this);
    }

    /// <summary>
    /// Returns the object to the pool after the delay in seconds.
    /// </summary>
    protected IEnumerator Pushing(float delay)
    {
        yield return new WaitForSeconds(delay);
        Pool.Push(this);
    }
}
