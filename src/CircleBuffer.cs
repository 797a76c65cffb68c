/*
 * Slot pool in a growable array. Free indices are kept in a HashSet, Count tracks occupied slots,
 * and m_Pointer marks the slot last added or matched, which First returns. Add first checks the
 * predicate against the slots: if any slot matches, it only moves the pointer there and does not
 * store obj. Every search scans all slots, including free ones that hold default(T).
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CircleBuffer<T>
{
    private T[] m_Buffer;
    private HashSet<int> m_EmptyIndexes;
    private int m_Pointer = 0;
    private int m_Length = 0;
    public int Count { get { return m_Length; } }
    /// <summary>
    /// Counts over every slot, so free slots holding default(T) are tested too.
    /// </summary>
    public int CountWithPredicate(Func<T, bool> predicate) { return m_Buffer.Count(predicate); }

    public int BufferLength { get { return m_Buffer.Length; } }

    private bool IsFull { get { return Count == BufferLength; } }
    private bool IsEmpty { get { return m_Length <= 0; } }
    public CircleBuffer(int count)
    {
        m_Buffer = new T[count];
        m_EmptyIndexes = new HashSet<int>();
        for (int i = 0; i < count; ++i)
        {
            m_EmptyIndexes.Add(i);
        }
    }

    public void Add(T obj, Predicate<T> comparePredicate)
    {
        // Growth happens before the lookup; a full buffer of 4 becomes 8, and indices 4 to 7 join
        // the free set.
        if (IsFull)
        {
            T[] previousBuffer = m_Buffer;
            m_Buffer = new T[previousBuffer.Length * 2];
            Array.Copy(previousBuffer, m_Buffer, previousBuffer.Length);
            for (int i = previousBuffer.Length; i < m_Buffer.Length; ++i)
            {
                m_EmptyIndexes.Add(i);
            }
        }

        // The predicate also sees default(T) in free slots, so it must handle that value.
        if (Contains(comparePredicate))
        {
            int index = FindIndex((a) => comparePredicate(a));
            if (index < 0) throw new NullReferenceException("wtf");

            m_Pointer = index;
        }
        else
        {
            // Takes whichever index the set yields first, which is not guaranteed to be the lowest
            // free one.
            int indx = m_EmptyIndexes.First();
            m_EmptyIndexes.Remove(indx);
            m_Buffer[m_Pointer = indx] = obj;
            ++m_Length;
        }
    }

    /// <summary>
    /// Frees the slot: it goes back to its default value and to the free set. Freeing a slot that
    /// is already free changes nothing.
    /// </summary>
    public void RemoveAt(int index)
    {
        if (!m_EmptyIndexes.Add(index)) return;
        m_Buffer[index] = default(T);
        --m_Length;
    }

    /// <summary>
    /// Returns the slot under the pointer, which is default(T) if that slot has been freed since.
    /// </summary>
    public T First()
    {
        return m_Buffer[m_Pointer];
    }

    public T FindFirst(Predicate<T> predicate)
    {
        for (int i = 0; i < BufferLength; ++i)
        {
            if (predicate(m_Buffer[i]))
            {
                return m_Buffer[i];
            }
        }
        return default(T);
    }

    /// <summary>
    /// Scans from the highest index down, so on ties it returns the match latest in the array.
    /// </summary>
    public T FindLast(Predicate<T> predicate)
    {
        for (int i = BufferLength - 1; i >= 0; --i)
        {
            if (predicate(m_Buffer[i]))
            {
                return m_Buffer[i];
            }
        }
        return default(T);
    }

    public int FindIndex(Predicate<T> predicate)
    {
        for (int i = 0; i < BufferLength; ++i)
        {
            if (predicate(m_Buffer[i]))
            {
                return i;
            }
        }
        return -1;
    }

    public bool Contains(Predicate<T> predicate)
    {
        for (int i = 0; i < BufferLength; ++i)
        {
            if (predicate(m_Buffer[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Writes through the indexer bypass the free set and Count.
    /// </summary>
    public T this[int index]
    {
        get { return m_Buffer[index]; }
        set { m_Buffer[index] = value; }
    }
}
