/*
 * Walks a member listed in the mission's ComeToLeader list to within 5 m of the raid leader, and
 * puts it on a free spot by the leader if it ends more than 5.5 m away. It then removes itself and
 * polls every 0.3–0.5 s until no valid, living entity is left in the list.
 */
namespace Seltalia.Server {
	using System.Collections.Generic;
	using System.Linq;
	using Seltalia.Shared;

	public class HeroMissionBrainComeToLeader : Activity, IActivityPerformAll {
		public IEnumerable<BrainInstruction> PerformAll() {
			var Leader = Entity.Cmp<RaidMember>().Leader;
			var mission = Entity.Cmp<RaidMember>().Raid.Entity.Cmp<HeroMission>();

			// A dead member takes itself off the list so it cannot hold the loop open.
			if (!Combat.Alive) {
				mission.ComeToLeader.Remove(Entity);
			}

			while (mission.ComeToLeader.Any(e => e.IsValid() && Seltalia.Server.Combat.IsAlive(e))) {
				if (mission.ComeToLeader.Contains(Entity)) {
					// The leader only removes itself and does not move.
					if (Leader.Entity != Entity) {
						var data = Mover.MovementData.Move(Leader.Entity.Location.Position, 5);
						yield return Wait(Mover, data);
						if(!Entity.Location.Position.InRange(Leader.Entity.Location.Position, 5.5f)) {
							var arc = ArcSlice.FromCircle(3);
							Entity.Location.Position = ServerUtils.GetFreeSpot(arc, ServerUtils.GetCostField(Leader.Entity), Leader.Entity.Location.location);
						}
					}
					mission.ComeToLeader.Remove(Entity);
				}
				yield return Wait(RandomUtil.NextFloat(0.3f, 0.5f));
			}
		}
	}
}
