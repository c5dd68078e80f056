using System;
using UnityEngine;

/// <summary>
/// Conversions between Pos/Heading (ground plane, degrees) and Unity's Vector3/Quaternion.
/// </summary>
public static class AsyncPosExtensions
{
    public static Pos ToPos(this Vector3 self)
    {
        return new Pos(self.x, self.z);
    }

    /// <summary>The position at height 0.</summary>
    public static Vector3 ToVector3Zero(this Pos self)
    {
        return new Vector3(self.X, 0f, self.Z);
    }

    public static Vector3 ToVector3(this Pos self, float y = 0f)
    {
        return new Vector3(self.X, y, self.Z);
    }

    /// <summary>The heading of a direction; 0 along +Z, 90 along +X.</summary>
    public static Heading ToHeading(this Pos self)
    {
        return new Heading((float)(Math.Atan2(self.X, self.Z) * 180.0 / Math.PI));
    }

    public static Heading ToHeading(this Quaternion self)
    {
        return new Heading(self.eulerAngles.y);
    }

    public static Quaternion ToQuaternion(this Heading self)
    {
        return Quaternion.Euler(0f, self.Angle, 0f);
    }

    /// <summary>Rotates the vector clockwise (seen from above) by the heading.</summary>
    public static Pos Rotate(this Pos self, Heading heading)
    {
        double rad = heading.Angle * Math.PI / 180.0;
        float sin = (float)Math.Sin(rad), cos = (float)Math.Cos(rad);
        return new Pos(self.X * cos + self.Z * sin, self.Z * cos - self.X * sin);
    }
}

namespace Seltalia.Shared
{
    public static class PosExtensions
    {
        /// <summary>Snaps the position to a grid of the given size whose points are shifted by offset.</summary>
        public static Pos SnapTo(this Pos self, float grid, Pos offset)
        {
            return new Pos((float)Math.Round((self.X - offset.X) / grid) * grid + offset.X, (float)Math.Round((self.Z - offset.Z) / grid) * grid + offset.Z);
        }
    }
}
