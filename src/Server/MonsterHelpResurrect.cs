/*
 * Production activity that never has a workplace and aborts whenever active work is handled.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	internal class MonsterHelpResurrect : MonsterProductionBase
	{
		protected override BrainInstruction DoHandleActiveWorking(float production)
		{
			return Abort();
		}

		protected override bool HasNoWorkplace()
		{
			return true;
		}
	}
}
