using System;
using System.Collections.Generic;
using System.Collections;

namespace Seltalia.Shared
{
	[Serializable]
	public class ActivityBrainData
	{
		/// <summary>
		/// Not serialized; EvalPerformType has to run again after loading.
		/// </summary>
		[NonSerialized]
		public ActivityPerformType PerformType;
		public IEnumerator<BrainInstruction> PerformAllEnumerator = null;
		public bool PerformedBefore = false;
		public bool Running = false;
		public object Parameter;
		// Is the next activity from the performAll the old activity again but the last was aborted?
		public bool LastActivityWasAborted = false;
		[NonSerialized]
		public BrainAbortAction AbortAction = BrainAbortAction.Abort;

		/// <summary>
		/// Invariant thoughts, each EngineUpdate checked, active.
		/// Changing this doesn't destroy the brain, but may cause an invalidation.
		/// </summary>
		public List<Thought> InvariantThoughts = new List<Thought>();
		/// <summary>
		/// Other thoughts (e.g. with every, or checked only at order change).
		/// Changing this will cause a brain destruction.
		/// </summary>
		public List<Thought> OtherThoughts = new List<Thought>();

		public ActivityBrainData()
		{
		}

		/// <summary>
		/// IActivityPerform is tested first, so an activity that implements both interfaces counts
		/// as Perform.
		/// </summary>
		public void EvalPerformType(IActivity activity)
		{
			if (activity is IActivityPerform)
				PerformType = ActivityPerformType.Perform;
			else if (activity is IActivityPerformAll)
				PerformType = ActivityPerformType.PerformAll;
			else
				PerformType = ActivityPerformType.BrainDead;
		}
	}
}
