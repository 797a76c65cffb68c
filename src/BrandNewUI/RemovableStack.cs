/*
 * A stack backed by a list whose last element is the top, with Remove and Contains so an item can
 * leave from any position. Pop and Peek throw InvalidOperationException when no item is at the
 * requested position.
 */
using System;
using System.Collections.Generic;

namespace BrandNewUI
{
    public class RemovableStack<T>
    {
        public void Push(T item)
        {
            m_Items.Add(item);
        }

        public T Pop()
        {
            if (m_Items.Count > 0)
            {
                var element = m_Items[m_Items.Count - 1];
                m_Items.RemoveAt(m_Items.Count - 1);

                return element;
            }

            throw new InvalidOperationException("InvalidOperation_EmptyRemovableStack");
        }

        public T Peek()
        {
            return Peek(Count - 1);
        }

        /// <summary>
        /// Index counts from the bottom, with 0 the oldest item. Peek() passes Count - 1 for the
        /// top, which is -1 on an empty stack and therefore throws.
        /// </summary>
        public T Peek(int index)
        {
            if (m_Items.Count > index && index >= 0)
            {
                return m_Items[index];
            }

            throw new InvalidOperationException($"Tried to get element {index}, but I only have {Count}");
        }

        /// <summary>
        /// Removes the first match from the bottom, which is the oldest copy when an item was
        /// pushed twice.
        /// </summary>
        public bool Remove(T item)
        {
            return m_Items.Remove(item);
        }

        public bool Contains(T item)
        {
            return m_Items.Contains(item);
        }

        public void Clear()
        {
            m_Items.Clear();
        }

        public int Count => m_Items.Count;

        private List<T> m_Items = new List<T>();
    }
}
