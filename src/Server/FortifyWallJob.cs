/*
 * Fortify job for one wall tile, approached from a working tile. Creation stores the wall and the
 * working tile, and, when a dungeon heart exists, the distance from the working tile to the heart.
 * The arrival estimate adds a penalty for that distance, scaled by the mover's speed and reduced
 * inside rooms with efficiency. UpgradeWall turns a throne room tier into a wall tier.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
    public class FortifyWallJob : JobSingleTile
    {
        public SeltaliaAsync.Evil.Tile WorkingTile;
        [System.NonSerialized]
        public float DistanceFromHeart;

        public FortifyWallJob()
        {
        }

        public override Job.CategoryEn Category
        {
            get { return Job.CategoryEn.Fortify; }
        }

        public static FortifyWallJob Create(SeltaliaAsync.Evil.Tile wandTile, SeltaliaAsync.Evil.Tile workingTile, OwnerEn owner)
        {
            var job = new FortifyWallJob();
            job.Place = wandTile;
            job.WorkingTile = workingTile;

            DungeonHeart dh = DungeonHeart.GetInstance(owner);
            if (dh != null)
                job.DistanceFromHeart = workingTile.Center.Distance(dh.Entity.Location.Position);

            return job;
        }

	    public override IEnumerable<SeltaliaAsync.Evil.Tile> PossibleTargetTiles { get { yield return WorkingTile; } }

		public override Activity GetActivity(WorkerBrain worker)
        {
            return worker.Entity.CmpOrAdd<FortifyWallBrain>();
        }

        public override float GetArrivalTime(WorkerBrain worker)
        {
            // The WorkerBrain overload always returns float.MaxValue; the Entity overload below
            // makes the actual estimate.
            return float.MaxValue;
        }

        public float GetArrivalTime(Entity entity)
		{
            if (!entity.IsReachable(WorkingTile.Center))
                return float.MaxValue;

            // float.MaxValue is returned until the movement estimate exists and has finished.
            if (asyncMovementCalculator == null || !asyncMovementCalculator.Finished)
                return float.MaxValue;

            float arrivalTime = GetArrivalTimeFast(entity);
            
            if (arrivalTime == float.MaxValue)
                return arrivalTime;

			float distanceFromHeart = DistanceFromHeart;

            var room = Room.Get<IRoomWithEfficiency>(WorkingTile);
            if (room != null)
            {
                arrivalTime *= 0.01f;
                distanceFromHeart *= 0.01f;
            }

		    Mover mover = entity.Cmp<Mover>();
		    if(mover != null && mover.MaxSpeed != 0.0f)
                return arrivalTime + (distanceFromHeart * 3.0f / mover.MaxSpeed);
            return arrivalTime;
        }

		public void UpgradeWall(int tier)
		{
			// The tier selects one bit; for example, tier 2 gives 1 << 2 = 4.
			SeltaliaAsync.Evil.WallTier target = (SeltaliaAsync.Evil.WallTier)(1 << tier);

			Region.GetRegion(Place).TileManager.UpgradeWall(WorkingTile, Place, target, true);
		}
    }
}
