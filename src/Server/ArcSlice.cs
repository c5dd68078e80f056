/*
 * Describes a wedge or ring around the forward direction and picks random points inside it.
 */
namespace Seltalia.Server
{
	public struct ArcSlice
	{
		[Persist]
		public float Arc;

		[Persist]
		public float MinDistance;

		[Persist]
		public float MaxDistance;

		/// <summary>
		/// The square root of a uniform value in [v, 1] spreads points evenly over the area. For
		/// example, Min 5 and Max 10 give v = 0.25, so the magnitude falls between 5 and 10. The
		/// angle is drawn in [-Arc, Arc] degrees.
		/// </summary>
		public Pos GetRandomPoint()
		{
			if (MaxDistance <= 0)
				return Pos.Zero;
			var v = MinDistance / MaxDistance;

			v = (v * v).Clamp01();

			float mag = MathEx.Sqrt(RandomUtil.NextFloat(v, 1f)) * MaxDistance; 

			return Pos.Forward.RotateDeg(RandomUtil.NextFloat(-Arc, Arc)) * mag;
		}

		/// <summary>
		/// An Arc of 180 covers both sides, giving a full circle.
		/// </summary>
		public static ArcSlice FromCircle(float radius)
		{
			return new ArcSlice { Arc = 180, MinDistance = 0, MaxDistance = radius};
		}

		public static ArcSlice FromCircle( float minRadius, float maxRadius)
		{
			return new ArcSlice { Arc = 180, MinDistance = minRadius, MaxDistance = maxRadius };
		}
	}
}
