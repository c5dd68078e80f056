/*
 * Monster activity that strengthens wall sections. Its priority query fetches a fortify job from
 * the JobManager when none is held, and it returns zero while the worker is bored, is cooling down
 * or has no job. Once pushed, it claims the job and walks to a point between the working tile and
 * the wall. There it holds position for a fixed time, marks the job finished, adds boredom and
 * upgrades the wall to the tier of the owner's first throne room. OnPop releases the position,
 * aborts an unfinished job and gives up responsibility for it.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class FortifyWallBrain : MonsterActivity,IActivityPerformAll, IBrainDescription
    {
        [System.NonSerialized]
        private DigManager digManager;

        [Persist, Hidden]
        private FortifyWallJob workPlace;
        [Persist, Hidden]
        private bool stayedAtPosition;

        [Persist]
        private float lerpFactorDistanceToWall = 0.3f;
        [Persist]
        private float maxBoredom = 10f;

        [Persist, Description("Boredom generated for one fortified wall section. Note: Units are idleing for a fraction of a second in between jobs, decreasing boredom by a very small amount.")]
        private float boredomPerFortifiedWall = 2.8f;

        public FortifyWallBrain()
        {
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            // The manager is cached again whenever the entity's owner changes; the handler is
            // registered only for newly created entities.
            CacheManager();
            if(isNewCreated)
                Entity.OnOwnerChanged.Register0(() => CacheManager());
        }

        void CacheManager()
        {
            digManager = Entity.GetManager<DigManager>(false);
        }

        [Synch]
        private bool FortifyingWall
        {
            get { return workPlace != null && workPlace.Stage == Job.Progress.Working; }
        }

        public override float BasePriority
        {
            get { return Constants.Instance.PriorityFortifyWall; }
        }

        public override float EffectivePriority
        {
            get
            {
                float res = base.EffectivePriority;
                if (res == 0.0f)
                    return 0.0f;

                if (Data.CoolingDownFromBoredom)
                    return 0.0f;

                // Example: if boredom only rises by 2.8 per wall, three walls give 8.4 and a
                // fourth gives 11.2, which reaches the limit of 10 and zeroes the priority.
                if (Data.Boredom >= maxBoredom)
                    return 0.0f;

                if (HasNoWorkplace())
                    return 0.0f;

                return res;
            }
        }

        bool HasNoWorkplace()
        {
            // Querying the priority has a side effect: it may take a job from the JobManager and
            // keep it in workPlace.
            if (workPlace == null)
                workPlace = Entity.GetManager<JobManager>().GiveFortifyWallJob(Entity);

            return workPlace == null;
        }

        public override void OnPush()
        {
            base.OnPush();

            // Dereferences workPlace, which is set only by HasNoWorkplace during the priority
            // query. This entity becomes the responsible worker, and SomeoneTookMyJob stops the
            // activity as soon as that changes.
            workPlace.ResponsibleWorker = Entity;
            Thought.Every(0.2f).When(SomeoneTookMyJob).Stop();
            // Stops once the wall tile is marked for digging; with no cached DigManager, this
            // condition never fires.
            Thought.Every(0.1f).When(TileMarkedAsDigged).Stop();
        }

        private bool SomeoneTookMyJob()
        {
            if (workPlace.Stage == Job.Progress.Working && workPlace.ResponsibleWorker != Entity)
            {
                // Someone else has started working on this.
                return true;
            }
            else if (workPlace.ResponsibleWorker != Entity)
            {
                // The job was passed to someone else.
                return true;
            }

            return false;
        }


        public IEnumerable<BrainInstruction> PerformAll()
        {
            // With factor 0.3, the worker stands 30% of the way from the working tile's center
            // toward the wall's center.
            Pos place = Pos.Lerp(workPlace.WorkingTile.Center, workPlace.Place.Center, lerpFactorDistanceToWall);
            yield return MoveTurn(new PosHead(place,
                (workPlace.Place.Center - place).ToHeading()), BrainAbortAction.Abort);

            workPlace.Stage = Job.Progress.Working;

            Dirty_FortifyWallBrain.FortifyingWall(this, FortifyingWall);

            StayAtPosition(true);

            yield return Wait(Constants.Instance.TimeToFortifyWall);

            workPlace.Stage = Job.Progress.Finished;

            Dirty_FortifyWallBrain.FortifyingWall(this, FortifyingWall);

            StayAtPosition(false);

            Data.IncreaseBoredom(boredomPerFortifiedWall);

            var tr = World.CmpList<ThroneRoom>(Entity.Owner).FirstOrDefault();

			if(tr != null)
			{
				workPlace.UpgradeWall(tr.Tier);
			}
        }

        void StayAtPosition(bool stay)
        {
            // stayedAtPosition makes repeated calls have no further effect, so the mover counter
            // is raised and lowered once per stay; the flag is persisted with the activity.
            if (stay == stayedAtPosition)
                return;

            if (stay) Mover.StayAtPosition.Increment();
            else Mover.StayAtPosition.Decrement();

            stayedAtPosition = stay;
        }

        public override void OnPop()
        {
            StayAtPosition(false);

            if (workPlace != null && workPlace.Stage != Job.Progress.Finished)
                workPlace.Stage = Job.Progress.Aborted;

            if (workPlace != null && workPlace.ResponsibleWorker == Entity)
                workPlace.ResponsibleWorker = null;

            workPlace = null;
            Dirty_FortifyWallBrain.FortifyingWall(this, FortifyingWall);
            base.OnPop();
        }

        private bool TileMarkedAsDigged()
        {
            return digManager != null && digManager.IsMarkedForDigging(workPlace.Place);
        }

        public ActivityInfo ActivityInfo
        {
            get
            {
                return new ActivityInfo()
                {
                    ActivityDescription = Loca.activity_fortify_wall,
                    ActivityType = ActivityTypeEn.FortifyWall
                };
            }
        }
    }
}
