/*
 * Mission whose members march in raid formation to the enemy player's dungeon heart attack spot.
 * It retries every 2 s while no heart exists, and pauses 2 s after each move before marching
 * again.
 */
namespace Seltalia.Server {
	using System.Collections.Generic;
	using Seltalia.Shared;

	public class HeroMissionDestroyHeart : HeroMission {
		public HeroMissionDestroyHeart() {
			BrainActivityType = typeof(HeroMissionBrainDestroyHeart);
		}
	}

	public class HeroMissionBrainDestroyHeart : HeroMissionActivity<HeroMission>, IActivityPerformAll {
		public IEnumerable<BrainInstruction> PerformAll() {
			while (true) {
				var heart = DungeonHeart.GetInstance(Mission.EnemyPlayer);
				if(heart == null) {
					yield return Wait(2);
					continue;
				}

				var goal = heart.AttackSpot;
				var minSpeed = Member.RaidMinSpeed;

				var data = new Mover.MovementData {
					Target = new PosHead(goal, Heading.Identity),
					FormationOffset = Member.GetFormationPosition(),
					FormationSpeedFactor = Member.RaidMinSpeed / Entity.Cmp<Mover>().MaxSpeed
				};

				yield return Wait(Mover, data, BrainAbortAction.Abort);

				yield return Wait(2);
			}
		}
	}
}
