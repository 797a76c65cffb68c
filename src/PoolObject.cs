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
