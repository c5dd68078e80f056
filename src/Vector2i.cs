/*
 * Integer grid vectors with componentwise arithmetic and value equality. Equals, its object
 * overload and Vector2iComparer all route to operator ==, and the comparer reuses the struct's
 * hash, so hashed collections agree with == on which keys match.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// An integer 2D vector on the ground grid (X and Z, like Pos): cells, tile offsets, directions.
/// </summary>
public struct Vector2i : IEquatable<Vector2i>
{
    public int X;
    public int Z;

    public Vector2i(int x, int z)
    {
        X = x;
        Z = z;
    }

    /// <summary>
    /// Stays in int, so distances can be compared exactly without a square root; for example, (3,
    /// 4) gives 25.
    /// </summary>
    public int sqrMagnitude
    {
        get { return X * X + Z * Z; }
    }

    public float magnitude
    {
        get { return (float)Math.Sqrt(X * X + Z * Z); }
    }

    public static Vector2i operator +(Vector2i a, Vector2i b) { return new Vector2i(a.X + b.X, a.Z + b.Z); }
    public static Vector2i operator -(Vector2i a, Vector2i b) { return new Vector2i(a.X - b.X, a.Z - b.Z); }
    public static Vector2i operator -(Vector2i a) { return new Vector2i(-a.X, -a.Z); }
    public static Vector2i operator *(Vector2i a, int f) { return new Vector2i(a.X * f, a.Z * f); }
    public static bool operator ==(Vector2i a, Vector2i b) { return a.X == b.X && a.Z == b.Z; }
    public static bool operator !=(Vector2i a, Vector2i b) { return !(a == b); }

    public bool Equals(Vector2i other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        // False for null and for any object that is not a Vector2i.
        return obj is Vector2i && this == (Vector2i)obj;
    }

    public override int GetHashCode()
    {
        // Each component is scaled by its own constant before the XOR so that swapped components
        // usually hash differently: (1, 0) gives 73856093 and (0, 1) gives 19349663.
        return X * 73856093 ^ Z * 19349663;
    }

    public override string ToString()
    {
        return "(" + X + ", " + Z + ")";
    }
}

/// <summary>
/// Comparer for sets and dictionaries keyed by Vector2i (no boxing).
/// </summary>
public class Vector2iComparer : IEqualityComparer<Vector2i>
{
    public static readonly Vector2iComparer Default = new Vector2iComparer();

    public bool Equals(Vector2i a, Vector2i b)
    {
        return a == b;
    }

    public int GetHashCode(Vector2i v)
    {
        return v.GetHashCode();
    }
}
