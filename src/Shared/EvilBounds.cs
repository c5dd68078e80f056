using System;

namespace Seltalia.Shared
{
    /// <summary>
    /// Axis-aligned rectangle on the ground plane, stored as Min and Max corners. Constructed like
    /// Unity's Bounds from a center and a size. Cleared is empty (Min above Max), so the first
    /// Encapsulate makes it the encapsulated bounds.
    /// </summary>
    public struct EvilBounds
    {
        public Pos Min;
        public Pos Max;

        public static readonly EvilBounds Cleared = new EvilBounds { Min = new Pos(float.PositiveInfinity, float.PositiveInfinity), Max = new Pos(float.NegativeInfinity, float.NegativeInfinity) };

        public EvilBounds(Pos center, Pos size)
        {
            Min = center - size / 2f;
            Max = center + size / 2f;
        }

        public Pos Center
        {
            get { return (Min + Max) / 2f; }
        }

        /// <summary>Half the size.</summary>
        public Pos Extents
        {
            get { return (Max - Min) / 2f; }
        }

        public Pos Size
        {
            get { return Max - Min; }
        }

        public void SetMinMax(Pos min, Pos max)
        {
            Min = min;
            Max = max;
        }

        public bool Contains(Pos p)
        {
            return p.X >= Min.X && p.X <= Max.X && p.Z >= Min.Z && p.Z <= Max.Z;
        }

        /// <summary>Grows the bounds so they also cover other.</summary>
        public void Encapsulate(EvilBounds other)
        {
            Min = new Pos(Math.Min(Min.X, other.Min.X), Math.Min(Min.Z, other.Min.Z));
            Max = new Pos(Math.Max(Max.X, other.Max.X), Math.Max(Max.Z, other.Max.Z));
        }

        /// <summary>
        /// True when the two overlap by more than border on both axes; bounds that only touch
        /// (or overlap by less than border) do not count.
        /// </summary>
        public static bool IntersectNoBorder(EvilBounds a, EvilBounds b, float border = 0f)
        {
            return a.Min.X + border < b.Max.X && b.Min.X + border < a.Max.X
                && a.Min.Z + border < b.Max.Z && b.Min.Z + border < a.Max.Z;
        }

        public static bool operator ==(EvilBounds a, EvilBounds b) { return a.Min == b.Min && a.Max == b.Max; }
        public static bool operator !=(EvilBounds a, EvilBounds b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return obj is EvilBounds && this == (EvilBounds)obj;
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ (Max.GetHashCode() << 1);
        }

        public override string ToString()
        {
            return "[" + Min + " .. " + Max + "]";
        }
    }
}
