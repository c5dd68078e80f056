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

    public float Magnitude
    {
        get { return (float)Math.Sqrt(X * X + Z * Z); }
    }

    public float SqrMagnitude
    {
        get { return X * X + Z * Z; }
    }

    /// <summary>Unit vector in the same direction; Zero stays Zero.</summary>
    public Pos Normalized
    {
        get
        {
            float m = Magnitude;
            return m > 1e-5f ? new Pos(X / m, Z / m) : Zero;
        }
    }

    public static float Distance(Pos a, Pos b)
    {
        return (a - b).Magnitude;
    }

    public static float DistanceSq(Pos a, Pos b)
    {
        return (a - b).SqrMagnitude;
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
