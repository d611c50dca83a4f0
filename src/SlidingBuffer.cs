/*
 * Keeps only the latest maxCount items: once full, each Add drops the oldest, and enumeration
 * yields items oldest first.
 */
using System.Collections;
using System.Collections.Generic;

public class SlidingBuffer<T> : IEnumerable<T>
{
    readonly Queue<T> _queue;
    readonly int _maxCount;

    public SlidingBuffer(int maxCount)
    {
        _maxCount = maxCount;
        _queue = new Queue<T>(maxCount);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    public void Add(T item)
    {
        // With maxCount 3 holding 1, 2, 3, adding 4 drops 1 and leaves 2, 3, 4.
        if (_queue.Count == _maxCount)
            _queue.Dequeue();

        _queue.Enqueue(item);
    }

    public void Clear()
    {
        _queue.Clear();
    }

    public IEnumerator<T> GetEnumerator()
    {
        return _queue.GetEnumerator();
    }
}
