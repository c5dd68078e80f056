/*
 * Clicking clears the provider's selected workstation by passing null, then runs the base click
 * handling.
 */
using UnityEngine;

namespace Seltalia.Client
{
	public class CancelResearchItemClient : RingMenuItemClient
	{
		public override void OnClick(RingMenuProviderClient provider)
		{
			RRoomCollection.SetSelectedWorkstation(provider, null);
			base.OnClick(provider);
		}
	}
}
