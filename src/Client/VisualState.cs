using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// VisualState is used to activate a state that must be active as long as this activity is active.
	/// If the state is already active, it's simply not reactivated.
	///
	/// TYPES:
	/// - action = action states like walk, drink, fight
	/// - modifier = modifier states like swimming, dead
	/// - trigger = triggered states like block, jump, spell
	/// </summary>
	public class VisualState : VisualActivity
	{
		private bool done;
		private MecanimParameter targetState;

		public override void Init(VisualBrain brain, AnimationInterface state)
		{
			Init(brain, state, VisualBrainCommand.state);
		}

		protected override void OnPush(VisualCommandParamList parameters)
		{
			// Without a Target parameter nothing is set and the state stays done.
			done = true;

			if (parameters.GetRequired(VisualCommandName.Target, out targetState))
			{
				state.SetBooleanState(targetState, true);
				done = false;
			}
		}

		public override void OnPop()
		{
			// Clears whatever targetState holds, including the fallback value when the push
			// failed.
			state.SetBooleanState(targetState, false);
			base.OnPop();
		}
	}
}
