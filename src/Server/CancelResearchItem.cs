/*
 * Ring menu item whose click finds a research station through
 * ProducedResearchItem.FindResearchStation and cancels that station's research with a refund.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
    public class CancelResearchItem : RingMenuItem
    {
        public CancelResearchItem()
        {
        }

        protected override LocaContext OnClickImpl(RingMenuProvider provider)
        {
            // true asks for a busy station, but a selected workstation that is a research station
            // is returned even when idle.
            ResearchStation station = ProducedResearchItem.FindResearchStation(provider, true);
            if (station == null) return LocaContext.Null;

            station.CancelResearch(true);

            return LocaContext.Null;
        }
    }
}
