/*
 * Describes digging one tile from a neighbouring working tile. The working tile takes part in job
 * identity and hashing and sets where the worker stands. IsCheapGold is fixed at creation from the
 * wall type and picks DigBrain's rate.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public class DigJob : JobSingleTile
    {
        private Tile workingTile;
        public bool IsCheapGold;

        public DigJob()
        {
        }

        public Pos DiggingPosition
        {
            // The stand point is 27% of the way from the working tile's center to the dug tile's
            // center; for example, (0,0) and (4,0) give (1.08,0).
            get { return Pos.Lerp(workingTile.Center, Place.Center, 0.27f); }
        }

        public override Job.CategoryEn Category
        {
            get { return Job.CategoryEn.StoneDig; }
        }

        public static DigJob Create(Tile tileToDig, Tile workingTile)
        {
            if (!tileToDig.IsValid()) return null;
            DigJob job = new DigJob();
            job.Place = tileToDig;
            job.workingTile = workingTile;
			job.IsCheapGold = tileToDig.GetTileField().IsGoldWallType(tileToDig);
            return job;
        }

        public override Activity GetActivity(WorkerBrain worker)
        {
            return worker.Entity.CmpOrAdd<DigBrain>();
        }
			
		public override bool IsSameJob(object obj)
		{
			// Two dig jobs on the same tile count as different jobs when they are worked from
			// different tiles.
			return base.IsSameJob(obj) && workingTile == ((DigJob)obj).workingTile;
		}

		public override int GetTargetHashCode()
		{
			int hash = base.GetTargetHashCode ();
			return (16127 * hash) + workingTile.GetHashCode();
		}

		public override IEnumerable<Tile> PossibleTargetTiles { get { yield return workingTile; } }

		public override IEnumerable<global::Pos> EvilInterestPositions
        {
            get
            {
                yield return DiggingPosition;
            }
        }
    }
}
