/*
 * Buffers items and hands them to a handler a limited number at a time. Each Update asks
 * frameLimit for a count and processes that many items, taking each one from the index getIndex
 * returns. getIndex defaults to 0, which gives first-in, first-out order. Flush processes all
 * items, or only those matching a predicate, with no limit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Queue of operations we want to execute on a frame
/// </summary>
/// <typeparam name="T"></typeparam>
internal class FrameLimitQueue<T> {
    private readonly Action<T> m_Handler;
    private readonly Func<int> m_FrameLimit;
    private readonly Func<int> m_GetIndex;

    private const int CLEANUP_SIZE_DEFAULT = 100;

    public int CleanUpSize { get; set; }

    private readonly List<T> m_Queue = new List<T>();

    public FrameLimitQueue(Action<T> handler, Func<int> frameLimit, Func<int> getIndex = null) {
        if (frameLimit == null) {
            throw new ArgumentNullException(nameof(frameLimit));
        }

        m_FrameLimit = frameLimit;

        if (handler == null) {
            throw new ArgumentNullException(nameof(handler));
        }

        m_Handler = handler;

        m_GetIndex = getIndex ?? (() => 0);

        CleanUpSize = CLEANUP_SIZE_DEFAULT;
    }

    public void Add(T obj) {
        m_Queue.Add(obj);
    }

    public bool Remove(T obj) {
        return m_Queue.Remove(obj);
    }

    public bool Remove(Func<T, bool> predicate) {
        // Removes only the first item the predicate matches.
        for (int i = m_Queue.Count, index = 0; index < i; index++) {
            if (predicate(m_Queue[index])) {
                return m_Queue.Remove(m_Queue[index]);
            }
        }

        return false;
    }

    public T FindAndRemove(Func<T, bool> predicate) {
        for (int i = m_Queue.Count, index = 0; index < i; index++) {
            if (predicate(m_Queue[index])) {
                T obj = m_Queue[index];
                m_Queue.Remove(m_Queue[index]);
                return obj;
            }
        }

        return default(T);
    }

    public int Count {
        get { return m_Queue.Count; }
    }

    /// <summary>
    /// With a limit of 20 and 50 items queued, 20 are handled and 30 remain. The Count check stops
    /// the loop early once the queue empties.
    /// </summary>
    public void Update() {
        int iter = m_FrameLimit();
        for (int i = 0; i < iter && m_Queue.Count > 0; i++) {
            ExecuteAndRemoveAt(m_GetIndex());
        }
    }

    /// <summary>
    /// Removal is in finally, so an item whose handler throws is logged and still dropped instead
    /// of being retried on every update.
    /// </summary>
    private void ExecuteAndRemoveAt(int i) {
        try {
            m_Handler(m_Queue[i]);
        } catch (Exception ex) {
            Debug.LogException(ex);
        } finally {
            m_Queue.RemoveAt(i);
        }
    }

    public void Flush(Func<T, bool> predicate = null) {
        var i = 0;
        // i advances only when an item is kept, because RemoveAt shifts the next item into slot i.
        while (i < m_Queue.Count) {
            if (predicate == null || predicate(m_Queue[i])) {
                ExecuteAndRemoveAt(i);
            } else {
                i++;
            }
        }
    }
}
