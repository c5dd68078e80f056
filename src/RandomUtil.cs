using System;
using System.Collections.Generic;

/// <summary>
/// The game's shared random source (server and client thread both draw from it, so it locks).
/// </summary>
public static class RandomUtil
{
    private static readonly Random random = new Random();

    /// <summary>A non-negative random int.</summary>
    public static int Next()
    {
        lock (random)
            return random.Next();
    }

    /// <summary>0 &lt;= result &lt; max.</summary>
    public static int Next(int max)
    {
        lock (random)
            return random.Next(max);
    }

    /// <summary>min &lt;= result &lt; max.</summary>
    public static int Next(int min, int max)
    {
        lock (random)
            return random.Next(min, max);
    }

    /// <summary>0 &lt;= result &lt; 1.</summary>
    public static float NextFloat()
    {
        lock (random)
            return (float)random.NextDouble();
    }

    public static float NextFloat(float min, float max)
    {
        return min + NextFloat() * (max - min);
    }

    public static bool NextBool()
    {
        return Next(2) == 0;
    }

    /// <summary>True with the given chance in percent (0..100).</summary>
    public static bool NextChance(float percent)
    {
        return NextFloat() * 100f < percent;
    }

    public static global::Heading Heading()
    {
        return new global::Heading(NextFloat() * 360f);
    }

    /// <summary>A random element, or default when there is none.</summary>
    public static T RandomItem<T>(this IEnumerable<T> items)
    {
        IList<T> list = items as IList<T> ?? new List<T>(items);
        return list.Count == 0 ? default(T) : list[Next(list.Count)];
    }

    /// <summary>Shuffles the list in place (Fisher-Yates).</summary>
    public static void RandomizeList<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Next(i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
}
