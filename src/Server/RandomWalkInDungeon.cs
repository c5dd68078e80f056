/*
 * Makes a monster wander tile by tile through dug dungeon space. On push it slows the mover and
 * fixes a random reference point 5 units away. PerformAll then repeatedly picks an adjacent
 * passable tile and walks to it in a straight line within 3 seconds. It counts each visit and
 * pauses every few tiles. Tile choice prefers the least-visited neighbours, farthest from the
 * reference point, so the walk spreads out and drifts away from it. OnPop undoes the speed change,
 * stops the nav agent and clears the counts.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	public class RandomWalkInDungeon : MonsterActivity, IActivityPerformAll
	{
		[Persist] [Hidden]
		public float Speedup = 0.7f;
		[Persist]	[Hidden]
		private Pos from;
		[Persist]
		private int pauseEveryTiles = 5;
		[Persist]
		private float pauseTime = 4f;
		[Hidden] [Persist]
		private Dictionary<Tile, int> visits = new Dictionary<Tile, int>(TileComparer.Default);
		[Persist] [Hidden]
		private bool targetReached;

		public override void OnPush()
		{
			base.OnPush();

			if (Mover.IsValid())
			{
				// Multiplying here and dividing in OnPop restores the original speed factor, which
				// only works while Speedup is non-zero.
				Mover.SpeedFactor *= Speedup;
			}

			// from stays fixed for the whole activity and is the point later tile choices move
			// away from.
			from = Entity.Location.Position + (Pos.Forward.Rotate(RandomUtil.Heading()) * 5f);
		}

		public IEnumerable<BrainInstruction> PerformAll()
		{
			// With pauseEveryTiles 5, pauseIn reaches 0 after five steps, so a pause of 3.2–4.8 s
			// (pauseTime 4 × 0.8–1.2) comes before the 6th, 11th… step.
			float pauseIn = pauseEveryTiles;

			while (true)
			{
				if (pauseIn <= 0f)
				{
					pauseIn = pauseEveryTiles;
					yield return Wait(pauseTime * RandomUtil.NextFloat(0.8f, 1.2f));
				}
				pauseIn -= 1f;

				var nextFleePosition = RequestFleePosition();
				// With no usable neighbour, the activity waits briefly and then aborts.
				if (!nextFleePosition.IsValid())
				{
					Log("Could not find position to wander");
					yield return Wait(0.7f);
					yield return Abort();
				}

				var rp = nextFleePosition.Center;
				Log("Next spot: {0}", rp);
				targetReached = false;

				Entity.Cmp<ServerNavAgent>().MoveDirectLine(rp, 0.1f, OnTargetReached);
				// Waits frame by frame until OnTargetReached fires or 3 s of AI time pass; on
				// timeout the walk simply continues from the current tile.
				float timeLeft = 3f;
				while (timeLeft > 0f) 
				{
					yield return Wait();
					if (targetReached) break;
					timeLeft -= AI.DeltaTime;
				}
				if (timeLeft <= 0f)
				{
					Log("Time's up");
				}
				
				int vis;
				if (!visits.TryGetValue(nextFleePosition, out vis)) vis = 0;
				vis++;
				visits[nextFleePosition] = vis;
			}
		}

		public override void OnPop()
		{
			base.OnPop();
			if (Mover.IsValid()) Mover.SpeedFactor /= Speedup;
			Entity.Cmp<ServerNavAgent>().StopMoving();
			visits.Clear();
		}

		private Tile RequestFleePosition()
		{
			var myTile = Entity.Location.Tile;
			var tf = myTile.GetTileField();
			if (tf == null) return myTile;
			var cf = Entity.GetCostField();

			// A neighbour must be dug, not blocked by a door, and have nav cost at most 100. A
			// diagonal also needs both orthogonal tiles dug, so the move can't cut a corner.
			var allPoints = myTile.EightNeighbours().Where(tile => {
				if (!tf.IsDigged(tile)) return false;
				if (DoorManager.Instance.IsBlockedByDoor(tile))
				{
					return false;
				}
				if (cf.GetCost(tile.Center.ToNavCell(cf.Bounds.Start)) > 100) return false;
				if (tile.X != myTile.X && tile.Z != myTile.Z)
				{
					// diagonal move
					if (!tf.IsDigged(new Tile(myTile.X, tile.Z))) return false;
					if (!tf.IsDigged(new Tile(tile.X, myTile.Z))) return false;
				}
				return true;
			}).ToArray();

			if (allPoints.Length == 0) return Tile.Invalid;
			if (allPoints.Length == 1) return allPoints[0];
			
			var minVisits = allPoints.Min(GetVisits);
			// Least-visited tiles are ordered farthest from from first. Each is accepted with 85%
			// chance in turn: the first is taken 85% of the time, the second about 12.75%. If all
			// are rejected, the first is taken.
			var options = allPoints.Where(p => GetVisits(p) == minVisits).OrderBy(p => -p.Center.DistanceSq(@from)).ToArray();
			// choose random above 85% chance
			foreach (var t in options)
			{
				if (RandomUtil.NextChance(85f)) return t;
			}
			return options.First();
		}

		private int GetVisits(Tile tile)
		{
			int vis;
			if (!visits.TryGetValue(tile, out vis)) return 0;
			return vis;
		}

		/// <summary>
		/// Called on success and failure alike; both set the flag so the wait loop in PerformAll
		/// ends.
		/// </summary>
		private void OnTargetReached(bool targetReached)
		{
			if (!targetReached)
			{
				Log("Could not reach target");
			}
			this.targetReached = true;
		}

		public override float BasePriority
		{
			get { return Constants.Instance.PriorityProduction; }
		}
	}
}
