// Stand-in for the XNA Vector2 that Farseer Physics uses: a plain 2D vector with the members the callers use.
namespace Microsoft.Xna.Framework
{
	using System;

	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public static readonly Vector2 Zero = new Vector2(0, 0);

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y);
		}

		public float LengthSquared()
		{
			return X * X + Y * Y;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X + b.X, a.Y + b.Y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X - b.X, a.Y - b.Y);
		}

		public static Vector2 operator -(Vector2 a)
		{
			return new Vector2(-a.X, -a.Y);
		}

		public static Vector2 operator *(Vector2 a, float f)
		{
			return new Vector2(a.X * f, a.Y * f);
		}

		public static Vector2 operator *(float f, Vector2 a)
		{
			return new Vector2(a.X * f, a.Y * f);
		}

		public static Vector2 operator /(Vector2 a, float f)
		{
			return new Vector2(a.X / f, a.Y / f);
		}

		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return !(a == b);
		}

		public bool Equals(Vector2 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && this == (Vector2)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ Y.GetHashCode();
		}

		public override string ToString()
		{
			return "{X:" + X + " Y:" + Y + "}";
		}
	}
}
