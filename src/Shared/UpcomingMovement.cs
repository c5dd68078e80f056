/*
 * Carries a single PosHead, ServerLocation, with no behavior.
 */
using UnityEngine;

namespace Seltalia.Shared
{
	public class UpcomingMovement
	{
		public PosHead ServerLocation;
	}
}
