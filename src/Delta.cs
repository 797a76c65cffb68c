/*
 * Two collections that record, beside their current contents, what changed since the last
 * ClearDelta. A caller can send only those changes and replay them elsewhere with ApplyDelta.
 * Local edits go through the indexer, Add and Remove, which keep the change set and the removal
 * set disjoint. ApplyDelta writes only the contents and leaves the receiver's own change sets
 * alone.
 */
using System.Collections.Generic;

public class DeltaDictionary<TKey, TValue>
{
    public readonly Dictionary<TKey, TValue> m_InternalDictionary;
    public readonly Dictionary<TKey, TValue> m_ChangedItems;
    public readonly HashSet<TKey> m_RemovedItems;

    public TValue this[TKey key]
    {
        get
        {
            return m_InternalDictionary[key];
        }
        set
        {
            // A key is never both changed and removed: setting it cancels any pending removal.
            m_RemovedItems.Remove(key);
            m_ChangedItems[key] = value;
            m_InternalDictionary[key] = value;
        }
    }

    public DeltaDictionary(IEqualityComparer<TKey> comparer)
    {
        m_InternalDictionary = new Dictionary<TKey, TValue>(comparer);
        m_ChangedItems = new Dictionary<TKey, TValue>(comparer);
        m_RemovedItems = new HashSet<TKey>(comparer);
    }

    public DeltaDictionary() : this(EqualityComparer<TKey>.Default)
    {
    }

    public bool ContainsKey(TKey key)
    {
        return m_InternalDictionary.ContainsKey(key);
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        return m_InternalDictionary.TryGetValue(key, out value);
    }

    public void Add(TKey key, TValue value)
    {
        // Add behaves like the indexer, so it overwrites an existing key instead of throwing.
        this[key] = value;
    }

    public bool Remove(TKey key)
    {
        m_ChangedItems.Remove(key);
        // The key is marked removed even if it was not present; the return value still reports
        // whether it was.
        m_RemovedItems.Add(key);
        return m_InternalDictionary.Remove(key);
    }

    public void Clear()
    {
        // Every current key is marked removed before the contents are dropped.
        foreach (var key in m_InternalDictionary.Keys)
        {
            m_RemovedItems.Add(key);
        }
        m_ChangedItems.Clear();
        m_InternalDictionary.Clear();
    }

    public void ClearDelta()
    {
        m_ChangedItems.Clear();
        m_RemovedItems.Clear();
    }

    public void ApplyDelta(Dictionary<TKey, TValue> changedItems, HashSet<TKey> removedItems)
    {
        // Removals run before changes, so a key that appears in both ends up holding the changed
        // value.
        foreach (var removedItem in removedItems)
        {
            m_InternalDictionary.Remove(removedItem);
        }

        foreach (var changedItem in changedItems)
        {
            m_InternalDictionary[changedItem.Key] = changedItem.Value;
        }
    }
}

public class DeltaHashSet<T>
{
    public readonly HashSet<T> m_InternalHashSet;
    public readonly HashSet<T> m_AddedItems;
    public readonly HashSet<T> m_RemovedItems;

    public DeltaHashSet(IEqualityComparer<T> comparer)
    {
        m_InternalHashSet = new HashSet<T>(comparer);
        m_AddedItems = new HashSet<T>(comparer);
        m_RemovedItems = new HashSet<T>(comparer);
    }

    public DeltaHashSet(HashSet<T> values, IEqualityComparer<T> comparer) : this(comparer)
    {
        m_InternalHashSet.UnionWith(values);
        m_AddedItems.UnionWith(values); // to sync initial state
    }

    public DeltaHashSet() : this(EqualityComparer<T>.Default)
    {
    }

    public bool Contains(T item)
    {
        return m_InternalHashSet.Contains(item);
    }

    public bool Add(T item)
    {
        m_RemovedItems.Remove(item);
        // Adding an item that is already present still records it as added; the return value tells
        // whether it was new.
        m_AddedItems.Add(item);
        return m_InternalHashSet.Add(item);
    }

    public void UnionWith(IEnumerable<T> xs)
    {
        foreach (var x in xs)
        {
            // Only items not yet present are added, so existing ones stay out of the added set.
            if (!Contains(x))
            {
                Add(x);
            }
        }
    }

    public bool Remove(T item)
    {
        m_AddedItems.Remove(item);
        m_RemovedItems.Add(item);
        return m_InternalHashSet.Remove(item);
    }

    public void ClearDelta()
    {
        m_AddedItems.Clear();
        m_RemovedItems.Clear();
    }

    public void ApplyDelta(HashSet<T> addedItems, HashSet<T> removedItems)
    {
        // Same order as DeltaDictionary.ApplyDelta, so an item in both sets ends up present.
        foreach (var removedItem in removedItems)
        {
            m_InternalHashSet.Remove(removedItem);
        }

        foreach (var addedItem in addedItems)
        {
            m_InternalHashSet.Add(addedItem);
        }
    }
}
