/*
 * Keeps a jobless worker busy while polling for work. OnEndCreate caches the brain and two
 * sub-activities, and Perform waits on praise when it can run, otherwise on goofing. Every half
 * second GotWork asks the JobManager for a job, and the activity stops once one is assigned.
 */
using System;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class WorkerIdle : Activity, IActivityPerform
	{
		/// <summary>
		/// These references are not serialized, so OnEndCreate must rebuild them before Perform or
		/// GotWork runs.
		/// </summary>
		[NonSerialized] 
		private WorkerBrain workerBrain;

		[NonSerialized] 
		private PraiseTheLord praise;

		[NonSerialized] 
		private GoofAround goof;

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);

			workerBrain = Entity.Cmp<WorkerBrain>();

			praise = Entity.CmpOrAdd<PraiseTheLord>();

			goof = Entity.CmpOrAdd<GoofAround>();
		}


		public BrainInstruction Perform()
		{
			if (praise.CanExecute()) 
			{
				return Wait (praise, BrainAbortAction.Abort);
			}

			return Wait (goof, BrainAbortAction.Abort);
		}

		public override void OnPush()
		{
			base.OnPush();

			// Thought for start working..
			Thought.Every(0.5f).When(GotWork).Stop();
		}

		/// <summary>
		/// Assigns the job as a side effect, so workerBrain.Data is already set when the thought
		/// stops the activity.
		/// </summary>
		bool GotWork()
		{
			if (workerBrain.Data == null)
			{
				workerBrain.Data = Entity.GetManager<JobManager>().NextJob(Entity.Cmp<WorkerBrain>());
			}

			return workerBrain.Data != null;
		}

	}

}
