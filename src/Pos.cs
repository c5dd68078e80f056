using System;
using System.Globalization;

/// <summary>
/// A position on the ground plane of the world (X and Z in metres; the height comes from the
/// terrain). Saves store it through ToString/Parse, so both keep to the invariant culture.
/// </summary>
public struct Pos : IEquatable<Pos>
{
    public float X;
    public float Z;

    public static readonly Pos Zero = new Pos(0f, 0f);
    /// <summary>The direction of Heading.Identity (+Z, as Unity's forward).</summary>
    public static readonly Pos Forward = new Pos(0f, 1f);

    public Pos(float x, float z)
    {
        X = x;
        Z = z;
    }

    public float Length
    {
        get { return (float)Math.Sqrt(X * X + Z * Z); }
    }

    public float LengthSq
    {
        get { return X * X + Z * Z; }
    }

    /// <summary>Unit vector in the same direction; Zero stays Zero.</summary>
    public Pos Normalized
    {
        get { return NormalizedOrZero; }
    }

    public Pos NormalizedOrZero
    {
        get
        {
            float l = Length;
            return l > 1e-6f ? new Pos(X / l, Z / l) : Zero;
        }
    }

    /// <summary>Makes this a unit vector (Zero stays Zero) and returns the former length.</summary>
    public float Normalize()
    {
        float l = Length;
        this = l > 1e-6f ? new Pos(X / l, Z / l) : Zero;
        return l;
    }

    /// <summary>Same direction with the given length; the vector must not be Zero.</summary>
    public Pos WithLength(float length)
    {
        return this * (length / Length);
    }

    /// <summary>Same direction with the given length, or Zero for a zero vector.</summary>
    public Pos GetWithLengthOrZero(float length)
    {
        return NormalizedOrZero * length;
    }

    /// <summary>Shortened to maxLength when longer.</summary>
    public Pos GetClamped(float maxLength)
    {
        float l = Length;
        return l > maxLength ? this * (maxLength / l) : this;
    }

    public Pos CmpMultiply(Pos other)
    {
        return new Pos(X * other.X, Z * other.Z);
    }

    public Pos CmpDivide(Pos other)
    {
        return new Pos(X / other.X, Z / other.Z);
    }

    /// <summary>Rotated clockwise seen from above, as a Heading of that many degrees.</summary>
    public Pos RotateDeg(float degrees)
    {
        return this.Rotate(new Heading(degrees));
    }

    public Pos RotateRad(float radians)
    {
        return RotateDeg(radians * 180f / (float)Math.PI);
    }

    /// <summary>Moves towards target by at most maxDistance.</summary>
    public Pos MoveTowards(Pos target, float maxDistance)
    {
        Pos delta = target - this;
        float l = delta.Length;
        return l <= maxDistance || l == 0f ? target : this + delta * (maxDistance / l);
    }

    public float Distance(Pos other)
    {
        return (this - other).Length;
    }

    public float DistanceSq(Pos other)
    {
        return (this - other).LengthSq;
    }

    public bool InRange(Pos other, float range)
    {
        return (this - other).LengthSq <= range * range;
    }

    public bool InRangeSq(Pos other, float rangeSq)
    {
        return (this - other).LengthSq <= rangeSq;
    }

    /// <summary>Both coordinates differ by at most epsilon.</summary>
    public bool AlmostEquals(Pos other, float epsilon)
    {
        return Math.Abs(X - other.X) <= epsilon && Math.Abs(Z - other.Z) <= epsilon;
    }

    public static float Distance(Pos a, Pos b)
    {
        return (a - b).Length;
    }

    public static float DistanceSq(Pos a, Pos b)
    {
        return (a - b).LengthSq;
    }

    public static float Dot(Pos a, Pos b)
    {
        return a.X * b.X + a.Z * b.Z;
    }

    /// <summary>Linear interpolation; t is clamped to [0, 1].</summary>
    public static Pos Lerp(Pos a, Pos b, float t)
    {
        t = t < 0f ? 0f : (t > 1f ? 1f : t);
        return new Pos(a.X + (b.X - a.X) * t, a.Z + (b.Z - a.Z) * t);
    }

    public static Pos operator +(Pos a, Pos b) { return new Pos(a.X + b.X, a.Z + b.Z); }
    public static Pos operator -(Pos a, Pos b) { return new Pos(a.X - b.X, a.Z - b.Z); }
    public static Pos operator -(Pos a) { return new Pos(-a.X, -a.Z); }
    public static Pos operator *(Pos a, float f) { return new Pos(a.X * f, a.Z * f); }
    public static Pos operator *(float f, Pos a) { return new Pos(a.X * f, a.Z * f); }
    public static Pos operator /(Pos a, float f) { return new Pos(a.X / f, a.Z / f); }
    public static bool operator ==(Pos a, Pos b) { return a.X == b.X && a.Z == b.Z; }
    public static bool operator !=(Pos a, Pos b) { return !(a == b); }

    public bool Equals(Pos other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is Pos && this == (Pos)obj;
    }

    public override int GetHashCode()
    {
        return X.GetHashCode() ^ (Z.GetHashCode() << 2);
    }

    /// <summary>"X Z" with round-trip precision; read back by Parse.</summary>
    public override string ToString()
    {
        return X.ToString("R", CultureInfo.InvariantCulture) + " " + Z.ToString("R", CultureInfo.InvariantCulture);
    }

    public static Pos Parse(string s)
    {
        string[] parts = s.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        return new Pos(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
    }
}
