/*
 * Adds a fixed priority of 45 to ActivityFightAware and declares no behavior of its own.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    class WaitForEnemiesActivity : ActivityFightAware, IActivityPriorized, IBrainStartActivity
    {
		#region IActivityPriorized Members

		public int ActivityPriority
		{
			get { return 45; }
		}

		#endregion
    }
}
