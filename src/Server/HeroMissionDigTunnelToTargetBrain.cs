/*
 * Drives raid members that dig their own tunnel to the mission target. While the target is
 * unreachable, a member digs the nearest undug route tile beside reachable ground and moves every
 * raid member onto it. Once the target is reachable, it marches in formation to the enemy heart's
 * attack spot. A persisted stage machine switches between moving, a 2 s pause after each move, and
 * digging. The mission-wide WaitUntilForDigging is shared by all members, so the raid digs no more
 * often than once per WaitTimeBetweenDig.
 */
namespace Seltalia.Server {
	using System.Linq;
	using SeltaliaAsync.Evil;
	using Seltalia.Shared;

	public class HeroMissionDigTunnelToTargetBrain : HeroMissionActivity<HeroMissionDigTunnelToTarget>, IActivityPerform  {

		public enum StageEn {
			TryMoveToTarget,
			WaitBecauseSomeMoveToTargetError, 
			DigNextTile
		}

		[Persist]
		[Hidden]
		StageEn nextThingToDo;

		public override void OnPush() {
			base.OnPush();

			Thought
				.When(RouteInvalid)
				.Abort();

			// Checked every 0.5 s: when digging has opened a path to the target, a brain wash
			// interrupts the dig stage.
			Thought
				.Every(0.5f)
				.When(IsTargetReachableAndStillDigging)
				.DoBrainWash();
		}

		public BrainInstruction Perform() {
			var targetIsReachable = IsTargetReachable();
			if(targetIsReachable && nextThingToDo != StageEn.WaitBecauseSomeMoveToTargetError && nextThingToDo != StageEn.TryMoveToTarget) {
				// the next tile was probably dug from someone else
				nextThingToDo = StageEn.TryMoveToTarget;
			}

			switch (nextThingToDo) {
				case StageEn.TryMoveToTarget: {
					if(targetIsReachable) {
						var goal = DungeonHeart.GetInstance(Mission.EnemyPlayer).AttackSpot;
						var minSpeed = Member.RaidMinSpeed;

						var data = new Mover.MovementData {
							Target = new PosHead(goal, Heading.Identity),
							FormationOffset = Member.GetFormationPosition(),
							FormationSpeedFactor = Member.RaidMinSpeed / Entity.Cmp<Mover>().MaxSpeed
						};

						// Set before the move so the next Perform pauses 2 s before it tries
						// again.
						nextThingToDo = StageEn.WaitBecauseSomeMoveToTargetError;
						return Wait(Mover, data, BrainAbortAction.Abort);
					} else {
						// The target is unreachable, so the member digs after a 1 s wait.
						nextThingToDo = StageEn.DigNextTile;
						return Wait(1);
					}
				}

				case StageEn.WaitBecauseSomeMoveToTargetError: {
					nextThingToDo = StageEn.TryMoveToTarget;
					return Wait(2);
				}

				case StageEn.DigNextTile: {
					if (Mission.WaitUntilForDigging > AI.Time) {
						return Wait(Mission.WaitUntilForDigging - AI.Time);
					} else {
						// Claims the next dig slot for the whole raid before digging, even if no
						// tile is found.
						Mission.WaitUntilForDigging = AI.Time + Mission.WaitTimeBetweenDig;
					}

					var tile = FindNextTile();

					if(tile == Tile.Invalid) {
						Log("Could not find next tile to dig");
						return Wait(2);
					}

					var tileManager = Region.GetRegion(tile).TileManager;
					if(tileManager == null) {
						Log("Could not find TileManager");
						return Wait(2);
					}
					tileManager.DestroyTileAndCreateLoot(Entity, tile);
					RMiniMapPing.PingAt(Mission.EnemyPlayer, tile.Center, PingType.Danger, 5f);
					// Every member is put on a random point of the new tile, so the raid moves
					// with the dig front.
					foreach (RaidMember member in Mission.Entity.Cmp<Raid>().Members) {
						member.Entity.Location.Position = tile.GetRandomPoint();
					}
					return Wait();
				}
			}

			Log("Unhandled nextThingToDo: {0}", nextThingToDo);
			return Wait(2);
		}

		bool IsTargetReachableAndStillDigging() {
			return nextThingToDo == StageEn.DigNextTile && IsTargetReachable();
		}

		bool IsTargetReachable() {
			// Reachability only counts from a dug tile, so a member standing in rock keeps
			// digging.
			return Entity.Location.Tile.IsDigged() && Entity.IsReachable(Mission.CustomTargetPosition);
		}

		Tile FindNextTile() {
			var myPos = Entity.Location.Position;
			var myTile = myPos.ToTile();

			// The closest undug route tile is chosen if it is the member's own tile or has a
			// four-neighbour it can reach.
			foreach (var tile in Mission.Route.Tiles.OrderBy(o => o.Center.DistanceSq(myPos))) {
				if(tile.IsDigged())
					continue;

				if(myTile == tile)
					return tile;

				if(tile.FourNeighbours().Any(o => Entity.IsReachable(o.Center)))
					return tile;
			}
			return Tile.Invalid;
		}

		bool RouteInvalid() {
			// A zero CustomTargetPosition counts as having no target and aborts the activity.
			return !Mission.IsValid() || !Mission.Route.IsValid() || Mission.CustomTargetPosition == Pos.Zero;
		}
	}

}
