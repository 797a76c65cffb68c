/*
 * Fixed-size ring buffer where index 0 is the latest Push, 1 the one before it, and so on.
 * Enumeration yields all Size slots from newest to oldest, including default values in slots never
 * written.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CircularBuffer<T> : IEnumerable<T> {
    public readonly int Size;
    T[] data;
    int last;

    public CircularBuffer(int size) {
        Size = size;
        data = new T[Size];
    }

    /// <summary>
    /// Also folds negative values into range; for example, with Size 4, last 1 and i 3, (-2 % 4 +
    /// 4) % 4 gives 2.
    /// </summary>
    int Wrap(int x) { return (x % Size + Size) % Size; }
    int Index(int i) { return Wrap(last - i); }
    
    public T this[int i] {
        get { 
            return data[Index(i)]; 
        }
        set {
            data[Index(i)] = value;
        }
    }

    public void Push(T x) {
        last = Wrap(last + 1);
        data[last] = x;
    }

    public IEnumerator<T> GetEnumerator() {
        for (int i = 0; i < Size; i++) 
            yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return this.GetEnumerator();
    }
}
