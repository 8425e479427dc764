/*
 * A queue that keeps its entries sorted by ascending integer priority in a list, so Dequeue and
 * Peek return the value with the lowest priority number. Enqueue pairs the value with its
 * priority, and Insert places the pair with a linear scan; enumeration yields values in that
 * sorted order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class PriorityQueue<TValue> : IEnumerable<TValue>
{
    /// <summary>
    /// This structure represents one item on the priority queue.
    /// It simply holds the value that was queued as well as its priority.
    /// </summary>
    private struct PriorityQueueEntry
    {
        public int priority;
        public TValue value;
    }

    List<PriorityQueueEntry> m_items = new List<PriorityQueueEntry>();

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public int Count {
        get { return m_items.Count; }
    }

    public IEnumerator<TValue> GetEnumerator()
    {
        foreach (PriorityQueueEntry item in m_items)
            yield return item.value;
    }

    public void Enqueue(TValue val, Int32 pri)
    {
        PriorityQueueEntry entry = new PriorityQueueEntry();
        entry.priority = pri;
        entry.value = val;
        Insert(entry);
    }

    private void Insert(PriorityQueueEntry entry)
    {
        if (m_items.Count > 0)
        {
            Int32 index = 0;
            // The scan stops at the first entry with an equal or higher priority, so a new entry
            // goes before existing equals: enqueue A at 2, then B at 2, and B is dequeued first.
            while (index < m_items.Count && entry.priority > m_items[index].priority)
                index++;

            m_items.Insert(index, entry);
        }
        else
            m_items.Add(entry);
    }

    public void RemoveAll(Predicate<TValue> match)
    {
        m_items.RemoveAll(v => match(v.value));
    }

    /// <summary>
    /// Index 0 does not exist on an empty queue, so callers must check Count before Dequeue or
    /// Peek.
    /// </summary>
    public TValue Dequeue()
    {
        TValue val = m_items[0].value;
        m_items.RemoveAt(0);
        return val;
    }

    public TValue Peek()
    {
        return m_items[0].value;
    }
}
