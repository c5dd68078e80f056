// Stand-in for the Unity engine: Random draws from a seedable generator.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Every member draws from one shared System.Random, and setting seed replaces it, so the same
	/// seed repeats the same later draws.
	/// </summary>
	public sealed class Random
	{
		static System.Random s_Random = new System.Random();
		static int s_Seed;

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_Random = new System.Random(value);
			}
		}

		public static float value { get { return (float)s_Random.NextDouble(); } }

		public static float Range(float min, float max)
		{
			return min + (float)s_Random.NextDouble() * (max - min);
		}

		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return s_Random.Next(min, max);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float angle = Range(0f, Mathf.PI * 2f);
				float r = Mathf.Sqrt(1f - z * z);
				return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z) * Mathf.Pow(value, 1f / 3f);
			}
		}

		public static Quaternion rotationUniform
		{
			get
			{
				float u1 = value, u2 = value * Mathf.PI * 2f, u3 = value * Mathf.PI * 2f;
				float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
				return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
			}
		}
	}
}
