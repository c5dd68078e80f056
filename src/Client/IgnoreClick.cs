/*
 * Makes its graphic reject every raycast, so clicks reach whatever lies behind it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class IgnoreClick : EvilBehaviour, ICanvasRaycastFilter
	{
		public bool IsRaycastLocationValid (Vector2 sp, Camera eventCamera)
		{
			return false;
		}
	}
}
