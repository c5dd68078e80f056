using System;
using System.Globalization;

/// <summary>
/// A rotation about the vertical axis in degrees, kept in [0, 360). 0 looks along +Z (Pos.Forward),
/// 90 along +X, as Unity's Quaternion.Euler(0, Angle, 0).
/// </summary>
public struct Heading : IEquatable<Heading>
{
    private float angle;
    private bool valid;

    public static readonly Heading Identity = new Heading(0f);
    /// <summary>"No heading": the default value.</summary>
    public static readonly Heading Invalid = default(Heading);

    public Heading(float angle)
    {
        angle %= 360f;
        if (angle < 0f)
            angle += 360f;
        this.angle = angle;
        this.valid = true;
    }

    public float Angle
    {
        get { return angle; }
    }

    public bool IsValid
    {
        get { return valid; }
    }

    /// <summary>Unit direction the heading looks at.</summary>
    public Pos Direction
    {
        get
        {
            double rad = angle * Math.PI / 180.0;
            return new Pos((float)Math.Sin(rad), (float)Math.Cos(rad));
        }
    }

    /// <summary>Unsigned angle in degrees (0..180) between two headings.</summary>
    public static float ShortestArc(Heading a, Heading b)
    {
        float d = Math.Abs(a.angle - b.angle) % 360f;
        return d > 180f ? 360f - d : d;
    }

    /// <summary>Turns from a towards b along the shorter way; t in [0, 1].</summary>
    public static Heading Slerp(Heading a, Heading b, float t)
    {
        float d = (b.angle - a.angle) % 360f;
        if (d > 180f)
            d -= 360f;
        else if (d < -180f)
            d += 360f;
        return new Heading(a.angle + d * t);
    }

    public static Heading operator +(Heading h, float degrees) { return new Heading(h.angle + degrees); }
    public static Heading operator -(Heading h, float degrees) { return new Heading(h.angle - degrees); }
    public static bool operator ==(Heading a, Heading b) { return a.valid == b.valid && a.angle == b.angle; }
    public static bool operator !=(Heading a, Heading b) { return !(a == b); }

    public bool Equals(Heading other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is Heading && this == (Heading)obj;
    }

    public override int GetHashCode()
    {
        return valid ? angle.GetHashCode() : -1;
    }

    public override string ToString()
    {
        return valid ? angle.ToString("R", CultureInfo.InvariantCulture) : "Invalid";
    }

    public static Heading Parse(string s)
    {
        return s == "Invalid" ? Invalid : new Heading(float.Parse(s, CultureInfo.InvariantCulture));
    }
}

/// <summary>
/// A position with a heading (where an entity stands and which way it looks).
/// </summary>
public struct PosHead : IEquatable<PosHead>
{
    public Pos Position;
    public Heading Heading;

    public static readonly PosHead Zero = new PosHead(Pos.Zero, Heading.Identity);

    /// <summary>At the position, looking along Heading.Identity.</summary>
    public PosHead(Pos position) : this(position, Heading.Identity)
    {
    }

    public PosHead(Pos position, Heading heading)
    {
        Position = position;
        Heading = heading;
    }

    /// <summary>A point given in this frame (Z forward) in world coordinates.</summary>
    public static Pos operator *(PosHead frame, Pos local)
    {
        return frame.Position + local.Rotate(frame.Heading);
    }

    /// <summary>A position and heading given in this frame in world coordinates.</summary>
    public static PosHead operator *(PosHead frame, PosHead local)
    {
        return new PosHead(frame * local.Position, new Heading(frame.Heading.Angle + local.Heading.Angle));
    }

    /// <summary>How far b has to move and turn to reach a.</summary>
    public static PosHeadDelta operator -(PosHead a, PosHead b)
    {
        return new PosHeadDelta { displacement = a.Position - b.Position, rotation = a.Heading.Angle - b.Heading.Angle };
    }

    /// <summary>A world point in this frame (Z forward); the inverse of frame * local.</summary>
    public Pos ToLocal(Pos world)
    {
        return (world - Position).Rotate(new Heading(-Heading.Angle));
    }

    public static bool operator ==(PosHead a, PosHead b) { return a.Position == b.Position && a.Heading == b.Heading; }
    public static bool operator !=(PosHead a, PosHead b) { return !(a == b); }

    public bool Equals(PosHead other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is PosHead && this == (PosHead)obj;
    }

    public override int GetHashCode()
    {
        return Position.GetHashCode() ^ Heading.GetHashCode();
    }

    public override string ToString()
    {
        return Position + " " + Heading;
    }

    public static PosHead Parse(string s)
    {
        int last = s.LastIndexOf(' ');
        return new PosHead(Pos.Parse(s.Substring(0, last)), Heading.Parse(s.Substring(last + 1)));
    }
}

/// <summary>
/// The difference of two PosHeads: displacement and rotation in degrees.
/// </summary>
public struct PosHeadDelta
{
    public Pos displacement;
    public float rotation;
}
