/*
 * Creates the job of building a gimmick, paid for in workshop points taken from toolboxes. Create
 * returns null when the owner's workshop manager holds fewer toolboxes than the cost. Otherwise
 * the job targets the gimmick's location and keeps its tile and cost for the WorkerBuildGimmick
 * activity that performs it.
 */
namespace Seltalia.Server
{
	using UnityEngine;
	using Seltalia.Shared;
	using BrainInstr = Seltalia.Shared.BrainInstruction;
	using PersistAttribute = global::PersistAttribute;

	public class BuildGimmickJob : JobLocationTarget
	{
		public Gimmick Gimmick = default(Gimmick);
		
		public int Cost = default(int);
		
		public SeltaliaAsync.Evil.Tile Tile = default(SeltaliaAsync.Evil.Tile);
		
		public BuildGimmickJob() : base() {
		}
		
		public override global::Seltalia.Server.Job.CategoryEn Category {
			get {
				return Job.CategoryEn.BuildGimmick;
			}
		}
		
		public static Job Create(Gimmick gimmick) {
			// A gimmick without a BuildCost costs nothing and skips the toolbox check.
			int cost = gimmick.Entity.Has<BuildCost>() ? gimmick.Entity.Cmp<BuildCost>().WorkshopPoints : 0;
			if ((cost > 0)) {
				var manager = gimmick.Entity.GetManager<WorkshopManager>();
				// With no WorkshopManager the cost check is skipped, and the job is still created.
				if (((manager != null) && (manager.TotalToolboxes < cost))) {
					return null;
				}
			}
			var job = new BuildGimmickJob();
			job.Target = gimmick.Entity.Location;
			job.Gimmick = gimmick;
			job.Cost = cost;
			job.Tile = job.Target.Tile;
			return job;
		}
		
		public override Activity GetActivity(WorkerBrain worker) {
			// Reuses the worker's existing WorkerBuildGimmick, or adds one.
			return worker.Entity.CmpOrAdd<WorkerBuildGimmick>();
		}
	}
}
