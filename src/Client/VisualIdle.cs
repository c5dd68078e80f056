/*
 * An idle activity: each Perform after the first one following a push plays one idle animation,
 * then waits 4 plus eight times a random float seconds. Popping resets the animation interface.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public class VisualIdle : VisualActivity, Seltalia.Shared.IActivityPerform
	{
		private bool firstRun;
		
		public override void Init(VisualBrain brain, AnimationInterface state)
		{
			Init(brain, state, VisualBrainCommand.idle);
		}

		protected override void OnPush(VisualCommandParamList parameters)
		{
			base.OnPush(parameters);
			firstRun = true;
		}

		public override void OnPop()
		{
			base.OnPop();

			state.Reset();
		}

		public Seltalia.Shared.BrainInstruction Perform()
		{
			if (!firstRun)
			{
				state.IdleOnce();
			}

			firstRun = false;

			return Seltalia.Shared.BrainInstruction.Wait(GetNextIdleIn());
		}

		private float GetNextIdleIn()
		{
			// Example: a random value of 0.5 gives 4 + 4 = 8 seconds.
			return 4f + RandomUtil.NextFloat() * 8f;
		}
	}
}
