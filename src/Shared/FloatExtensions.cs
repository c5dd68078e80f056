using System;

namespace Seltalia.Shared
{
	public static class FloatExtensions
	{
		/// <summary>
		/// The magnitude with the given number of decimals, e.g. 5 and 2 give "5.00"; callers write
		/// the sign themselves, as DamageAspect does.
		/// </summary>
		public static string ToString(float value, int decimals)
		{
			return Math.Abs(value).ToString("F" + decimals);
		}
	}
}
