/*
 * Ring menu item exposing a static RPC target that forwards a player's laughter request to
 * REvilLaughterManager for that player's home region.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class EvilLaughterRingMenuItem : RingMenuItem
    {
        public EvilLaughterRingMenuItem()
        {
        }

        [RPCTargetAttribute]
        private static void Laugh(Seltalia.Shared.Player sender, int laughterIndex)
        {
            // An unknown sender or a missing home region drops the request silently.
            if (sender == null) return;

            Region region = Region.GetHomeRegion(sender.Owner);
            if (region == null) return;

            REvilLaughterManager.Laugh(region, laughterIndex);
        }
    }
}
