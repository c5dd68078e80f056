using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extension forms of small number and vector helpers (component-wise Vector3 maths, clamping,
/// rounding), and the fuzzy name match of the console commands.
/// </summary>
public static class NumberExtensions
{
    public static int Clamp(this int value, int min, int max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    public static float Clamp(this float value, float min, float max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    public static int FloorToInt(this float f)
    {
        return (int)Math.Floor(f);
    }

    public static float Abs(this float f)
    {
        return Math.Abs(f);
    }

    public static float Sqrt(this float f)
    {
        return (float)Math.Sqrt(f);
    }

    public static void Fill<T>(this T[] array, T value)
    {
        for (int i = 0; i < array.Length; i++)
            array[i] = value;
    }

    /// <summary>Every component within epsilon.</summary>
    public static bool NearlyEqual(this Vector3 a, Vector3 b, float epsilon = 1e-4f)
    {
        return Math.Abs(a.x - b.x) <= epsilon && Math.Abs(a.y - b.y) <= epsilon && Math.Abs(a.z - b.z) <= epsilon;
    }

    /// <summary>Every component within epsilon (q and -q are not taken as equal).</summary>
    public static bool NearlyEqual(this Quaternion a, Quaternion b, float epsilon = 1e-4f)
    {
        return Math.Abs(a.x - b.x) <= epsilon && Math.Abs(a.y - b.y) <= epsilon && Math.Abs(a.z - b.z) <= epsilon && Math.Abs(a.w - b.w) <= epsilon;
    }

    public static Vector3 CmpSign(this Vector3 v)
    {
        return new Vector3(Math.Sign(v.x), Math.Sign(v.y), Math.Sign(v.z));
    }

    public static Vector3 CmpPow(this Vector3 v, float exponent)
    {
        return new Vector3((float)Math.Pow(v.x, exponent), (float)Math.Pow(v.y, exponent), (float)Math.Pow(v.z, exponent));
    }

    /// <summary>Distance on the ground plane (x and z).</summary>
    public static float Distance2D(this Vector3 a, Vector3 b)
    {
        return (float)Math.Sqrt(a.Distance2DSq(b));
    }

    public static bool AnyNaN(this Vector3 v)
    {
        return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
    }

    public static Vector3 CmpMultiply(this Vector3 a, Vector3 b)
    {
        return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public static Vector3 CmpDivide(this Vector3 a, Vector3 b)
    {
        return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    /// <summary>Every component clamped to [min, max].</summary>
    public static Vector3 CmpClamp(this Vector3 v, float min, float max)
    {
        return new Vector3(v.x.Clamp(min, max), v.y.Clamp(min, max), v.z.Clamp(min, max));
    }

    public static float DistanceSq(this Vector3 a, Vector3 b)
    {
        return (a - b).sqrMagnitude;
    }

    /// <summary>Squared distance on the ground plane (x and z).</summary>
    public static float Distance2DSq(this Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x, dz = a.z - b.z;
        return dx * dx + dz * dz;
    }

    /// <summary>
    /// The candidate that best matches the typed text, ignoring case: an exact match, else the
    /// first that starts with it, else the first that contains it; the text itself when none does.
    /// </summary>
    public static string FuzzyBestMatch(this string text, IEnumerable<string> candidates)
    {
        string starts = null, contains = null;
        foreach (string c in candidates)
        {
            if (string.Equals(c, text, StringComparison.OrdinalIgnoreCase))
                return c;
            if (starts == null && c.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                starts = c;
            if (contains == null && c.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                contains = c;
        }
        return starts ?? contains ?? text;
    }
}
