/*
 * Feeds a research-type progress bar with remaining divided by max, both synchronized fields.
 */
using System;

namespace Seltalia.Client
{
    public class EnergyOnlyBarProvider : ProgressBarProvider
    {
        [SynchFrom(41214)]
        float max;

        [SynchFrom(3600)] 
        float remaining;

        public override ProgressBarType BarType
        {
            get { return ProgressBarType.Research; }
        }

        public override float Progress
        {
            get
            {
                // A zero max reports 0 rather than dividing by it.
                if (max == 0)
                    return 0;
                return remaining / max;
            }
        }
    }
}
