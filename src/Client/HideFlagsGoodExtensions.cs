/*
 * Converts GoodHideFlags to Unity's HideFlags by a direct numeric cast.
 */
using UnityEngine;

namespace Seltalia.Client
{
	public static class HideFlagsGoodExtensions
	{
		public static HideFlags ToUnity(
			this GoodHideFlags good
		)
		{
			return (HideFlags)good;
		}
	}
}
