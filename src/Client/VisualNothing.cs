/*
 * An activity with no behaviour of its own that fills the nothing command slot.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public class VisualNothing : VisualActivity
	{
		public override void Init(VisualBrain brain, AnimationInterface state)
		{
			Init(brain, state, VisualBrainCommand.nothing);
		}
	}
}
