/*
 * Extension helpers that let a dictionary of collections act as a multimap, plus helpers that pick
 * the smallest or largest item by a selected key. The dictionary helpers create the inner
 * collection on first use. The remove helpers can also drop an inner collection once it is empty,
 * so callers never manage the inner collections themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Seltalia.Server;
using Seltalia.Shared;
using Debug = UnityEngine.Debug;

public static class ListUtils {
    /// <summary>
    ///     Inserts the value into the list. If the list's capacity is smaller than target index, capacity is increased to
    ///     target. Extending the capacity will be initialized with default(Value).
    /// </summary>
    public static void AddToListAt<Key, List, Value>(this Dictionary<Key, List> self, Key key, Value value, int index)
        where List : IList<Value>, new() {
        // Pads the list with default(Value) up to index, then appends or overwrites. For example,
        // with Count 2 and index 4, two defaults are added (Count 4) and value is appended at 4.
        // With index 1, slot 1 is overwritten.
        List list;
        if (!self.TryGetValue(key, out list)) {
            self.Add(key, list = new List());
        }

        while (list.Count < index) {
            list.Add(default(Value));
        }
        if (list.Count == index) {
            list.Add(value);
        } else {
            list[index] = value;
        }
    }

    public static void AddToList<Key, List, Value>(this Dictionary<Key, List> self, Key key, Value value)
        where List : ICollection<Value>, new() {
        self.AddToList<Key, List, Value>(key, value, false);
    }

    public static void AddToList<Key, List, Value>(this Dictionary<Key, List> self, Key key, Value value,
        bool ignoreDuplicates)
        where List : ICollection<Value>, new() {
        // The duplicate check runs only for an existing list, because a freshly created one is
        // empty; Contains cost depends on the collection type.
        List list;
        if (!self.TryGetValue(key, out list)) {
            self.Add(key, list = new List());
        } else if (ignoreDuplicates && list.Contains(value)) {
            return;
        }
        list.Add(value);
    }

    /// <summary>
    /// Defaults to deleteIfEmpty true, so removing the last value also removes the key.
    /// </summary>
    public static bool RemoveFromList<Key, List, Value>(this Dictionary<Key, List> self, Key key, Value value)
        where List : ICollection<Value> {
        return self.RemoveFromList(key, value, true);
    }

    public static bool RemoveFromList<Key, List, Value>(this Dictionary<Key, List> self, Key key, Value value,
        bool deleteIfEmpty)
        where List : ICollection<Value> {
        List list;
        if (!self.TryGetValue(key, out list)) {
            return false;
        }
        // A null inner collection counts as not found; with deleteIfEmpty, a null or empty entry
        // is removed even when value was not in it.
        bool found = list != null && list.Remove(value);
        if (deleteIfEmpty) {
            if (list == null || list.Count == 0) {
                self.Remove(key);
            }
        }
        return found;
    }

    public static IEnumerable<T> Concat<T>(this IEnumerable<T> self, params T[] t) {
        // The cast sends the call to Enumerable.Concat; without it, overload resolution picks this
        // params method again and recurses.
        return self.Concat((IEnumerable<T>) t);
    }

    public static T MinItem<T, U>(this IEnumerable<T> self, Func<T, U> selector) where U : IComparable<U> {
        // Returns default(T) for an empty sequence. Ties keep the earliest item because only a
        // strictly smaller key replaces the current minimum.
        IEnumerator<T> it = self.GetEnumerator();
        if (!it.MoveNext()) {
            return default(T);
        }
        T minItem = it.Current;

        // A single-item sequence returns without calling selector at all.
        if (!it.MoveNext()) {
            return minItem;
        }
        U minValue = selector(minItem);
        do {
            T item = it.Current;
            U value = selector(item);
            if (value.CompareTo(minValue) < 0) {
                minValue = value;
                minItem = item;
            }
        } while (it.MoveNext());

        return minItem;
    }

    /// <summary>
    /// Unlike MinItem, calls selector on the first item even when it is alone, so the returned key
    /// is always the selector's value. An empty sequence gives a pair of defaults.
    /// </summary>
    public static Pair<T, U> MinItemAndDistance<T, U>(this IEnumerable<T> self, Func<T, U> selector)
        where U : IComparable<U> {
        IEnumerator<T> it = self.GetEnumerator();
        if (!it.MoveNext()) {
            return Pair.Create(default(T), default(U));
        }
        T minItem = it.Current;
        U minValue = selector(minItem);
        while (it.MoveNext()) {
            T item = it.Current;
            U value = selector(item);
            if (value.CompareTo(minValue) < 0) {
                minValue = value;
                minItem = item;
            }
        }
        return Pair.Create(minItem, minValue);
    }

    public static Pair<TSource, TKey> Max<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector,
        IComparer<TKey> comparer) {
        // A null source or selector gives default(Pair), not an exception; a null comparer falls
        // back to Comparer<TKey>.Default.
        if (source == null || keySelector == null) {
            return default(Pair<TSource,TKey>);
        }
        if (comparer == null) {
            // Only override the comparer when is null, to avoid a if evaluation for each value
            comparer = Comparer<TKey>.Default;
        }

        using (var iter = source.GetEnumerator()) {
            if (!iter.MoveNext()) {
                return default(Pair<TSource,TKey>);
            }
            var max = iter.Current;
            var key = keySelector(max);
            while (iter.MoveNext()) {
                var item = iter.Current;
                var newkey = keySelector(item);
                // A strictly greater key is required, so for keys 3, 7, 7 the first item with 7 is
                // kept.
                if (comparer.Compare(newkey, key) > 0) {
                    max = item;
                    key = newkey;
                }
            }
            return new Pair<TSource, TKey>(max, key);
        }
    }

    /// <summary>
    /// Returns default(V) when the key is absent, e.g. 0 for int values or null for reference
    /// types.
    /// </summary>
    public static V TryGetValueOrDefault<K, V>(this Dictionary<K, V> self, K key) {
        return self.TryGetValueOrDefault(key, default(V));
    }

    public static V TryGetValueOrDefault<K, V>(this Dictionary<K, V> self, K key, V def) {
        V value;
        if (self.TryGetValue(key, out value)) {
            return value;
        }
        return def;
    }
}
