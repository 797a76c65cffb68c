using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object pool of PrefabStorage prefabs, keyed by prefab id: Push keeps an object inactive for
/// the next Pop of its id. Disabled, Pop always instantiates and Push destroys.
/// </summary>
public static class Pool
{
    private static readonly Dictionary<string, Stack<IPoolObject>> s_Pushed = new Dictionary<string, Stack<IPoolObject>>();

    public static bool Enabled = true;

    /// <summary>
    /// Objects instantiated by Pop.
    /// </summary>
    public static int Created { get; private set; }

    /// <summary>
    /// Objects waiting in the pool.
    /// </summary>
    public static int Pushed { get; private set; }

    public static T Pop<T>(string id) where T : Component, IPoolObject
    {
        Stack<IPoolObject> pushed;
        if (Enabled && s_Pushed.TryGetValue(id, out pushed))
        {
            while (pushed.Count > 0)
            {
                IPoolObject obj = pushed.Pop();
                Pushed--;
                // An object destroyed with its parent while pooled is skipped.
                if (obj as Object)
                {
                    obj.gameObject.SetActive(true);
                    return (T)obj;
                }
            }
        }

        Created++;
        return PrefabStorage.CreateObject<T>(id, Vector3.zero, Quaternion.identity, null);
    }

    public static void Push<T>(T obj) where T : Component, IPoolObject
    {
        if (!Enabled)
        {
            Object.Destroy(obj.gameObject);
            return;
        }

        obj.gameObject.SetActive(false);
        obj.transform.SetParent(null, false);

        Stack<IPoolObject> pushed;
        if (!s_Pushed.TryGetValue(obj.Id, out pushed))
            s_Pushed[obj.Id] = pushed = new Stack<IPoolObject>();
        pushed.Push(obj);
        Pushed++;
    }
}

/// <summary>
/// Pool of copies of one prefab: Pop reuses a pushed copy or makes a new one.
/// </summary>
public class Pool<T> where T : Component
{
    private readonly T m_Prefab;
    private readonly Stack<T> m_Free;

    public Pool(int capacity, T prefab)
    {
        m_Prefab = prefab;
        m_Free = new Stack<T>(capacity);
    }

    public T Pop(Transform parent)
    {
        T item = m_Free.Count > 0 ? m_Free.Pop() : Object.Instantiate(m_Prefab, parent);
        item.transform.SetParent(parent, false);
        item.gameObject.SetActive(true);
        return item;
    }

    public void Push(T item)
    {
        item.gameObject.SetActive(false);
        m_Free.Push(item);
    }
}
