using System;
using System.Collections.Generic;

/// <summary>
/// List helpers that avoid LINQ allocations, and float rounding in the Mathf style.
/// </summary>
public static class CollectionExtensions
{
    /// <summary>Adds the item unless an equal one is in the list; true when added.</summary>
    public static bool AddUnique<T>(this IList<T> list, T item)
    {
        if (list.Contains(item))
            return false;
        list.Add(item);
        return true;
    }

    /// <summary>Adds the item unless this very instance is in the list; true when added.</summary>
    public static bool AddUniqueRef<T>(this IList<T> list, T item) where T : class
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (ReferenceEquals(list[i], item))
                return false;
        }
        list.Add(item);
        return true;
    }

    /// <summary>Removes in O(1) by moving the last element into the gap; the order changes.</summary>
    public static void RemoveAtUnsorted<T>(this IList<T> list, int index)
    {
        int last = list.Count - 1;
        if (index != last)
            list[index] = list[last];
        list.RemoveAt(last);
    }

    /// <summary>AddUnique for structs (no boxing when T is IEquatable); true when added.</summary>
    public static bool AddUniqueStruct<T>(this List<T> list, T item) where T : struct
    {
        if (list.ContainsStruct(item))
            return false;
        list.Add(item);
        return true;
    }

    /// <summary>Removes the first element equal to item; true when one was removed.</summary>
    public static bool RemoveStruct<T>(this List<T> list, T item) where T : struct
    {
        var comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < list.Count; i++)
        {
            if (comparer.Equals(list[i], item))
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    /// <summary>Index of the last element equal to item, or -1.</summary>
    public static int WorkingLastIndexOf<T>(this IList<T> list, T item)
    {
        var comparer = EqualityComparer<T>.Default;
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (comparer.Equals(list[i], item))
                return i;
        }
        return -1;
    }

    public static bool EvilContains<T>(this IEnumerable<T> items, T item)
    {
        var comparer = EqualityComparer<T>.Default;
        foreach (T x in items)
        {
            if (comparer.Equals(x, item))
                return true;
        }
        return false;
    }

    /// <summary>The first element; the sequence must not be empty.</summary>
    public static T EvilFirst<T>(this IEnumerable<T> items)
    {
        foreach (T x in items)
            return x;
        throw new InvalidOperationException("EvilFirst on an empty sequence");
    }

    public static float EvilSum<T>(this IEnumerable<T> items, Func<T, float> selector)
    {
        float sum = 0f;
        foreach (T x in items)
            sum += selector(x);
        return sum;
    }

    /// <summary>Contains for structs (no boxing when T is IEquatable).</summary>
    public static bool ContainsStruct<T>(this IList<T> list, T item) where T : struct
    {
        var comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < list.Count; i++)
        {
            if (comparer.Equals(list[i], item))
                return true;
        }
        return false;
    }

    public static int RoundToInt(this float f)
    {
        return (int)Math.Round(f);
    }

    public static int CeilToInt(this float f)
    {
        return (int)Math.Ceiling(f);
    }

    public static float Clamp01(this float f)
    {
        return f < 0f ? 0f : (f > 1f ? 1f : f);
    }
}
