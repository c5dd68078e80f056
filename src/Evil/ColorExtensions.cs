namespace Seltalia.Evil
{
	using UnityEngine;

	public static class ColorExtensions
	{
		/// <summary>
		/// Relative luminance (Rec. 709 weights) of the color taken into linear space.
		/// </summary>
		public static float GetLuminosityLin(this Color self)
		{
			Color linear = self.linear;
			return 0.2126f * linear.r + 0.7152f * linear.g + 0.0722f * linear.b;
		}
	}
}
