/*
 * Gold dig job on one tile, worked from a neighbouring tile; its category is given at creation
 * rather than fixed. As in DigJob, identity and hashing include the working tile, the worker
 * stands 27% of the way toward the dug tile, and GoldDigBrain performs the work.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public class GoldDigJob : JobSingleTile
    {
        private Tile workingTile;
        private Job.CategoryEn category;


        public GoldDigJob()
        {
        }

        public Pos DiggingPosition
        {
            get { return Pos.Lerp(workingTile.Center, Place.Center, 0.27f); }
        }

        public override Job.CategoryEn Category
        {
            get { return category; }
        }

        /// <summary>
        /// Returns null for an invalid tile, so callers must check the result.
        /// </summary>
        public static GoldDigJob Create(Tile tileToDig, Tile workingTile, Job.CategoryEn category)
        {
            if (!tileToDig.IsValid()) return null;
            GoldDigJob job = new GoldDigJob();
            job.Place = tileToDig;
            job.workingTile = workingTile;
            job.category = category;
            return job;
        }

        public override Activity GetActivity(WorkerBrain worker)
        {
            return worker.Entity.CmpOrAdd<GoldDigBrain>();
        }

        public override bool IsSameJob(object obj)
		{
			return base.IsSameJob(obj) && workingTile == ((GoldDigJob)obj).workingTile;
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

        public override string ToString()
        {
            // A StoneDig category is labelled as cheap gold. The text lists each possible target
            // tile, and the only one is the working tile.
            return (Category == Job.CategoryEn.StoneDig ? "Cheap Gold Dig at " : "Gold Dig at " ) + string.Join(",", (from p in PossibleTargetTiles select p.ToString()).ToArray());
        }
    }
}
