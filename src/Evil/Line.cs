/*
 * Part of a 2D segment type built from two points, with an intersection test and slope-intercept
 * parameters.
 */
namespace Seltalia.Evil
{
	using UnityEngine;

	public partial struct Line
	{
		private const float E = 0.0001f;

		public Vector2 point0;
		public Vector2 point1;

		public bool IntersectsWith(Line other)
		{
			Vector2 dummy;
			return this.GetIntersection(other, out dummy);
		}

		/// <summary>
		/// For (0,1) to (2,5) this gives m = 2 and y = 1. Near-vertical segments instead return
		/// their lowest and highest y.
		/// </summary>
		private void GetLineParams(out float y, out float m, out bool isVertical)
		{
			Vector2 dir = this.point1 - this.point0;

			isVertical = Mathf.Abs(dir.x) < E;
			if (isVertical)
			{
				y = Mathf.Min(this.point0.y, this.point1.y);
				m = Mathf.Max(this.point0.y, this.point1.y);
			}
			else
			{
				m = dir.y / dir.x;
				y = this.point0.y - this.point0.x * m;
			}
		}
	}
}
