/*
 * Lets a worker staff a HospitalBed. HealMonsterJob.Create binds a bed and sets the job's Place to
 * the tile of the bed's worker healing position. WorkerHealMonster walks to that position,
 * registers itself as the bed's HealingWorker, and once a second calls HandleHealingInBed on each
 * valid patient. When no valid patients remain, it marks the job Finished and stops; OnPop clears
 * the registration.
 */
using System;
using System.Collections.Generic;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Server
{
	public class HealMonsterJob : JobSingleTile
	{
		public HospitalBed Bed;

		/// <summary>
		/// Yields the bed's own tile, while Create sets Place to the healing position's tile.
		/// </summary>
		public override IEnumerable<Tile> PossibleTargetTiles 
		{
			get 
			{
				yield return Bed.Entity.Location.Tile;
			}
		}

		public override Job.CategoryEn Category { get { return Job.CategoryEn.HealMonster; }}

		public override Activity GetActivity (WorkerBrain worker)
		{
			// The activity component is reused if the worker already has one.
			return worker.Entity.CmpOrAdd<WorkerHealMonster>();
		}

        public static HealMonsterJob Create(HospitalBed bed)
        {
            HealMonsterJob result = new HealMonsterJob();
            result.Bed = bed;
            result.Place = bed.WorkerHealingPosition.Position.ToTile();
            return result;
        }
	}

	public class WorkerHealMonster : JobActivity<HealMonsterJob>, IActivityPerformAll, IBrainDescription
	{
		[Hidden, Synch, Persist] bool activeHealing;
        [Persist, Hidden] HospitalBed registeredBed;

		bool ActiveHealing
		{
			get 
			{
				return activeHealing;
			}
			set
			{
				Set(ref activeHealing, value);
			}
		}
		
		public override void OnPush ()
		{
			base.OnPush ();
			
			// Ties the activity's lifetime to the bed staying valid.
			Thought.StopWhenInvalid(Data.Bed);
		}

		public IEnumerable<BrainInstruction> PerformAll ()
		{
            yield return MoveTurn(Data.Bed.WorkerHealingPosition);
				
			ActiveHealing = true;

            // The bed is kept in a persisted field so OnPop can unregister even if Data changes.
            registeredBed = Data.Bed;
            registeredBed.HealingWorker = Entity;

			Thought.Every(1).Do(HandleHealing).Quiet();

			yield return BrainDead ();
		}

		BrainInstruction HandleHealing()
		{
			int patientCount = 0;
			foreach (Entity patient in Data.Bed.GetPatients())
			{
				if (!patient.IsValid()) 
					continue;

				patientCount++;

				var healingBrain = patient.Cmp<HealingBrain>();
				if (healingBrain != null) healingBrain.HandleHealingInBed();
			}

			// Returning null keeps the one-second thought running; zero valid patients finishes
			// the job.
			if (patientCount > 0)
			{
				return null;
			}

			Data.Stage = Job.Progress.Finished;
			return Stop();
		}

		public override void OnPop ()
		{
			base.OnPop ();

			ActiveHealing = false;

            // Clears the registration only if it still points to this worker, so a newer healer is
            // not erased.
            if (registeredBed.IsValid() && registeredBed.HealingWorker == Entity)
            {
                registeredBed.HealingWorker = null;
            }
            registeredBed = null;
		}

		public ActivityInfo ActivityInfo
		{
			get
			{
				return new ActivityInfo()
				{
					ActivityDescription = Loca.activity_worker_praise,
					ActivityType = ActivityTypeEn.GetWorshipped
				};
			}
		}
	}
}
