/*
 * Passes the base class's broken result to the child thresher controller's broken flag.
 */
using UnityEngine;

namespace Seltalia.Client
{
	class TrapThresherClient : ChangineGameControllerBase<TrapThresher_Sage_GameController>
	{
		protected override void SetBrokenState (bool broken)
		{
			Controller.broken = broken;
		}
	}
}
