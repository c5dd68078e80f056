/*
 * Finds where two segments cross by comparing their slope-intercept forms from GetLineParams,
 * handling vertical segments separately. It then keeps the point only if it lies within each
 * non-vertical segment's x range, widened by E.
 */
namespace Seltalia.Evil
{
	using UnityEngine;

	public partial struct Line
	{
		/// <summary>
		/// True when the two segments meet; the meeting point goes to intersection. Parallel
		/// segments, overlapping or not, count as not meeting.
		/// </summary>
		public bool GetIntersection(Line other, out Vector2 intersection)
		{
			intersection = Vector2.zero;
			float y0, m0, y1, m1;
			bool vertical0, vertical1;
			this.GetLineParams(out y0, out m0, out vertical0);
			other.GetLineParams(out y1, out m1, out vertical1);

			float x, y;
			if (vertical0 && vertical1)
				return false;
			if (vertical0)
			{
				x = this.point0.x;
				y = m1 * x + y1;
				if (y < y0 - E || y > m0 + E)
					return false;
			}
			else if (vertical1)
			{
				x = other.point0.x;
				y = m0 * x + y0;
				if (y < y1 - E || y > m1 + E)
					return false;
			}
			else
			{
				// Nearly equal slopes count as parallel, which also avoids dividing by a near-zero
				// difference below.
				if (Mathf.Abs(m0 - m1) < E)
					return false;
				// Solves m0*x + y0 = m1*x + y1; e.g. slopes 1 and -1 with intercepts 0 and 2 give
				// x = 1, y = 1.
				x = (y1 - y0) / (m0 - m1);
				y = m0 * x + y0;
			}

			// Vertical segments skip this range test because their x is fixed at point0.x.
			if (!vertical0 && !this.ContainsX(x))
				return false;
			if (!vertical1 && !other.ContainsX(x))
				return false;
			intersection = new Vector2(x, y);
			return true;
		}

		private bool ContainsX(float x)
		{
			return x >= Mathf.Min(this.point0.x, this.point1.x) - E && x <= Mathf.Max(this.point0.x, this.point1.x) + E;
		}
	}
}
