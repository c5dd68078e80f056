/*
 * Conversions from Pos: ToVector3Ground and ToVector3Floor resolve height through Picking, while
 * ToVector2 maps X and Z to the 2D x and y.
 */
using Seltalia.Shared;
using UnityEngine;

public static class Vector3Extensions
{
    public static Vector3 ToVector3Ground(this Pos self)
    {
        return Seltalia.Client.Picking.GetGroundPosition(self);
    }

    public static Vector3 ToVector3Floor(this Pos self)
    {
        return Seltalia.Client.Picking.GetFloorPosition(AsyncPosExtensions.ToVector3Zero(self));
    }

    public static Vector2 ToVector2(this Pos self)
    {
        return new Vector2(self.X, self.Z);
    }
}
