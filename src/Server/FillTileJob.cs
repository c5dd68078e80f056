/*
 * A worker fills a dug tile back in. FillTileBrain moves to the tile's center and disables its
 * body for a fixed time. It then sets the tile undug if FillManager still lists it as a possible
 * job. Afterwards the fill, stone-dig and gold-dig job categories are refreshed, since filling
 * changes which tiles can be dug or filled.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public class FillTileJob : JobSingleTile
    {
        public FillTileJob()
        {
        }

        public override Job.CategoryEn Category
        {
            get { return Job.CategoryEn.StoneFill; }
        }

        public static FillTileJob Create(Tile tile)
        {
            FillTileJob job = new FillTileJob();
            job.Place = tile;
            return job;
        }

        public override Activity GetActivity(WorkerBrain worker)
        {
            return worker.Entity.CmpOrAdd<FillTileBrain>();
        }

	    public override IEnumerable<Tile> PossibleTargetTiles { get { yield return Place; } }
    }

    public class FillTileBrain : JobActivity<FillTileJob>,IActivityPerformAll
    {
        [Synch]
        private bool isActiveFilling;

        private bool IsActiveFilling
        {
            get { return isActiveFilling; }
            set { this.Set(ref isActiveFilling, value); }
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            yield return Move(Data.Place.Center);

            Data.Stage = Job.Progress.Working;

            IsActiveFilling = true;
            if (Entity.Body != null)
                Entity.Body.Disabled.Increment(this);

            yield return Wait(Constants.Instance.WorkerTimeToFillTile);

            // Rechecked after the wait, so a tile that stopped being a possible fill job in the
            // meantime is left unchanged; the job is still marked finished.
            if (Entity.GetManager<FillManager>().GetPossibleJobs().Contains(Data.Place))
            {
                Data.Place.GetTileField().SetDigged(Data.Place, false);
            }

            Data.Stage = Job.Progress.Finished;

            var jm = Entity.GetManager<JobManager>();
            jm.UpdateJobsWithCategory(Job.CategoryEn.StoneFill);
            jm.UpdateJobsWithCategory(Job.CategoryEn.StoneDig);
            jm.UpdateJobsWithCategory(Job.CategoryEn.GoldDig);
        }


        public override void OnPop()
        {
            base.OnPop();

            // The body is re-enabled only if it was disabled here, which pairs each
            // Increment(this) with one Decrement(this).
            if (IsActiveFilling)
            {
                IsActiveFilling = false;
                if (Entity.Body != null)
                    Entity.Body.Disabled.Decrement(this);
            }
        }
    }
}
