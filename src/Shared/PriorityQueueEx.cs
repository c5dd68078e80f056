using System;
using System.Collections;
using System.Collections.Generic;

namespace Seltalia.Shared
{
    /// <summary>
    /// Values ordered by ascending key; values with equal keys leave in the order they were added.
    /// Kept as two parallel sorted lists, so it saves with the list serializer and its order
    /// survives a load.
    /// </summary>
    public class PriorityQueueEx<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        /// <summary>
        /// keys[i] and values[i] make up one entry, so every insert and removal must touch both
        /// lists at the same index or the entries come apart.
        /// </summary>
        private List<K> keys;
        private List<V> values;

        public PriorityQueueEx() : this(0)
        {
        }

        public PriorityQueueEx(int capacity)
        {
            keys = new List<K>(capacity);
            values = new List<V>(capacity);
        }

        public int Count
        {
            get { return keys.Count; }
        }

        public bool IsEmpty
        {
            get { return keys.Count == 0; }
        }

        public void Clear()
        {
            keys.Clear();
            values.Clear();
        }

        public void Enqueue(K key, V value)
        {
            // after the last entry whose key is <= key
            var comparer = Comparer<K>.Default;
            int lo = 0, hi = keys.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                // Using <= steps past equal keys, so lo ends after the last equal key and a new
                // entry leaves after older ones with that key. With keys 1, 2, 2, 3 and a new key
                // 2, lo ends at 3, between the second 2 and the 3.
                if (comparer.Compare(keys[mid], key) <= 0)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            // Insert shifts every later item, so adding costs time linear in Count even though the
            // search is logarithmic.
            keys.Insert(lo, key);
            values.Insert(lo, value);
        }

        public void Add(K key, V value)
        {
            Enqueue(key, value);
        }

        /// <summary>The first entry; the queue must not be empty.</summary>
        public KeyValuePair<K, V> Peek()
        {
            // On an empty queue the list indexer throws ArgumentOutOfRangeException.
            return new KeyValuePair<K, V>(keys[0], values[0]);
        }

        public KeyValuePair<K, V> Dequeue()
        {
            var first = Peek();
            // Removing index 0 shifts all remaining items down, so a dequeue is linear in Count.
            keys.RemoveAt(0);
            values.RemoveAt(0);
            return first;
        }

        public V DequeueValue()
        {
            return Dequeue().Value;
        }

        /// <summary>The first entry whose value matches, or a default pair.</summary>
        public KeyValuePair<K, V> Find(Func<V, bool> match)
        {
            for (int i = 0; i < keys.Count; i++)
            {
                if (match(values[i]))
                    return new KeyValuePair<K, V>(keys[i], values[i]);
            }
            // A stored entry whose key and value are both default looks the same as no match.
            return default(KeyValuePair<K, V>);
        }

        public bool Remove(KeyValuePair<K, V> entry)
        {
            // Key and value are compared with their default equality, and only the first equal
            // entry in queue order is removed.
            return RemoveFirstWhere(kv => EqualityComparer<K>.Default.Equals(kv.Key, entry.Key) && EqualityComparer<V>.Default.Equals(kv.Value, entry.Value));
        }

        public bool RemoveFirstWhere(Func<KeyValuePair<K, V>, bool> match)
        {
            for (int i = 0; i < keys.Count; i++)
            {
                if (match(new KeyValuePair<K, V>(keys[i], values[i])))
                {
                    keys.RemoveAt(i);
                    values.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        public int RemoveWhere(Func<KeyValuePair<K, V>, bool> match)
        {
            int removed = 0;
            // Walking from the end means RemoveAt only shifts items already visited, so no entry
            // is skipped.
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                if (match(new KeyValuePair<K, V>(keys[i], values[i])))
                {
                    keys.RemoveAt(i);
                    values.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>In queue order.</summary>
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            for (int i = 0; i < keys.Count; i++)
                yield return new KeyValuePair<K, V>(keys[i], values[i]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
