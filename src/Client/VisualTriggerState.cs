/*
 * When pushed with a Target parameter, fires that Mecanim trigger once; PerformAll then waits half
 * a second and stops this activity.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public class VisualTriggerState : VisualActivity, Seltalia.Shared.IActivityPerformAll
	{
		public override void Init(VisualBrain brain, AnimationInterface state)
		{
			Init(brain, state, VisualBrainCommand.trigger_state);
		}

		protected override void OnPush(VisualCommandParamList parameters)
		{
			MecanimParameter target;
			if (parameters.GetRequired(VisualCommandName.Target, out target))
				state.SetTriggerState(target);
		}

		public IEnumerable<Seltalia.Shared.BrainInstruction> PerformAll()
		{
			// Stop is yielded only after the 0.5 s wait.
			yield return Seltalia.Shared.BrainInstruction.Wait(0.5f);
			yield return Seltalia.Shared.BrainInstruction.Stop(this);
		}
	}
}
