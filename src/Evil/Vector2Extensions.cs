/*
 * Per-component helpers for Vector2: clamping, power, sign, multiply and divide act on x and y
 * independently. The extension class forwards to or mirrors Vector2Math and adds distance helpers.
 */
namespace Seltalia.Evil
{
	using UnityEngine;

	public static class Vector2Math
	{
		public static Vector2 CmpClamp(Vector2 v, float min, float max)
		{
			return new Vector2(Mathf.Clamp(v.x, min, max), Mathf.Clamp(v.y, min, max));
		}

		public static Vector2 CmpPow(Vector2 v, float pow)
		{
			// Mathf.Pow on a negative component with a fractional power gives NaN, so (-4, 9)
			// raised to 0.5 becomes (NaN, 3).
			return new Vector2(Mathf.Pow(v.x, pow), Mathf.Pow(v.y, pow));
		}
	}

	public static class Vector2Extensions
	{
		public static Vector2 CmpClamp2(this Vector2 v, float min, float max)
		{
			return Vector2Math.CmpClamp(v, min, max);
		}

		public static Vector2 CmpPow2(this Vector2 v, float pow)
		{
			return Vector2Math.CmpPow(v, pow);
		}

		public static Vector2 CmpClampEx2(this Vector2 self, Vector2 min, Vector2 max)
		{
			return new Vector2(Mathf.Clamp(self.x, min.x, max.x), Mathf.Clamp(self.y, min.y, max.y));
		}

		public static Vector2 CmpSign2(this Vector2 v)
		{
			// Mathf.Sign returns 1 for zero, so (0, -3) maps to (1, -1).
			return new Vector2(Mathf.Sign(v.x), Mathf.Sign(v.y));
		}

		public static Vector2 CmpMultiply2(this Vector2 v, Vector2 o)
		{
			return new Vector2(v.x * o.x, v.y * o.y);
		}

		public static Vector2 CmpDivide2(this Vector2 v, Vector2 o)
		{
			return new Vector2(v.x / o.x, v.y / o.y);
		}

		/// <summary>
		/// Skips the square root, so it suits comparing distances.
		/// </summary>
		public static float DistanceSq2(this Vector2 self, Vector2 other)
		{
			return (self - other).sqrMagnitude;
		}

		public static float Distance2(this Vector2 self, Vector2 other)
		{
			return (self - other).magnitude;
		}
	}
}
