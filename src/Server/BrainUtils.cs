/*
 * Answers spatial questions for server-side AI: finding the nearest entity or component, gathering
 * entities or components inside a radius, listing allies, and finding a walkable position near a
 * blocked point. FindNearest sorts candidates by straight-line distance and then measures the real
 * distance only while a closer result is still possible. FindAround reads fixtures from the
 * physics world and keeps one result per entity. The large-area walkable search scans a shared
 * offset table, built on first use and sorted nearest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Dynamics;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public static class BrainUtils
	{
		/// <summary>
		/// Holds the 12 offsets with |x|+|z| of at most 2, without the origin;
		/// FindNearestWalkableNeighbour scales them by 0.75, so (2,0) is tested at 1.5 units from
		/// the start.
		/// </summary>
		private static readonly Pos[] neighbourDeltas = new[]
		{
			new Pos(0, -2), 
			new Pos(-1, -1), new Pos(0, -1), new Pos(1, -1), 
			new Pos(-2, 0), new Pos(-1, 0), new Pos(1, 0), new Pos(2, 0), 
			new Pos(-1, 1), new Pos(0, 1), new Pos(1, 1), 
			new Pos(0, 2)
		};

		/// <summary>
		/// Stays null until the first FindNearestWalkableInLargeArea call, then is shared by every
		/// later call.
		/// </summary>
		private static List<NavCell> neighbourDeltasLarge = null;
		
		private static int CompareNearest<T>(Pair<float, T> t1, Pair<float, T> t2)
		{
			return t1.First.CompareTo(t2.First);
		}
		
		public static Pos EntityToPos(Entity entity)
		{
			return entity.Location.Position;
		}
		
		public static Pos ComponentToPos_Location<T>(T comp) where T : IComponent
		{
			return comp.Entity.Location.Position;
		}
		
		public static Pos ComponentToPos_Area<T>(T comp) where T : IComponent
		{
			return comp.Entity.Area.CenterTile.Center;
		}
		
		public static Entity FindNearestEntity(this Entity self, IEnumerable<Entity> list, bool pathDistance = true)
		{
			return FindNearest(self.Owner, EntityToPos, list, self.Location.Position, pathDistance);
		}

		public static T FindNearest<T>(this Entity self, IEnumerable<T> list, bool pathDistance = true) where T : IComponent
		{
			return FindNearest(self.Owner, ComponentToPos_Location, list, self.Location.Position, pathDistance);
		}

		/// <summary>
		/// With pathDistance, the cost field comes from the region at from for the given owner. If
		/// there is no region or no field, the search reruns with straight-line distance. An empty
		/// list returns default(T).
		/// </summary>
		public static T FindNearest<T>(OwnerEn owner, Func<T, Pos> pos, IEnumerable<T> list, Pos from, bool pathDistance = true)
		{
			ICostField costField = null;
			if (pathDistance)
			{
				Region region = Region.GetRegion(from);
				costField = region != null ? region.GetCostField(owner) : null;
				if (costField == null)
					return FindNearest(owner, pos, list, from, false);
			}

			List<Pair<float, T>> nearest = new List<Pair<float, T>>();
			foreach (var x in list)
				nearest.Add(Pair.Create(from.Distance(pos(x)), x));
			nearest.Sort(CompareNearest);
			float nearestDist = float.MaxValue;
			var nearestEn = default(T);
			foreach (var pair in nearest)
			{
				// Candidates are sorted by straight-line distance, so the loop stops at the first
				// one farther than the best measured distance. For example, straight-line
				// distances 3, 5 and 9 with path distances 7 and 6 give a best of 6 after the
				// second candidate, so 9 is never measured.
				if (pair.First > nearestDist)
					break;

				float dist = !pathDistance ? from.Distance(pos(pair.Second)) : ServerUtils.DistancePath(costField, from, pos(pair.Second));
				if (dist < nearestDist)
				{
					nearestDist = dist;
					nearestEn = pair.Second;
				}
			}
			return nearestEn;
		}

		public static T FindNearestRoom<T>(this Entity self, IEnumerable<T> rooms, out Tile nearestRoomTile) where T : IComponent
		{
			// Searches with the home-region unit cost field from the entity's current tile, and
			// returns the room tile through the out parameter.
			var pair = self.Region.NavGrid.FindNearestRoom(self.Region.CostFieldUnitsInHomeRegion, rooms, self.Location.Tile);
			nearestRoomTile = pair.First;
			return pair.Second;
		}

		public static T FindNearestRoom<T>(this Entity self, IEnumerable<T> rooms) where T : IComponent
		{
			Tile dummy;
			return FindNearestRoom(self, rooms, out dummy);
		}

		public static IEnumerable<Entity> GetAllFriends(Entity master)
		{
			// A raid with more than one member returns the other members at any distance.
			// Otherwise it returns friendly combatants within AlertRadius that are not flagged
			// NonThreat, excluding the master.
			var raidMember = master.Cmp<RaidMember>();
			if (raidMember != null && raidMember.Members.Count() > 1)
				return raidMember.Members.Select((m) => m.Entity).Where(e => e != master);

			Pos myPos = master.Location.Position;
			return World.CmpList<Combat>(master.Owner).Where(combat => combat.Entity.Location.Position.Distance(myPos) < Constants.Instance.AlertRadius && master != combat.Entity && !combat.NonThreat && Combat.AreFriends(master, combat.Entity)).Select(combat => combat.Entity);
		}
		
		public static List<T> FindAround<T>(this Entity self, float distance)
		{
			return FindAround<T>(self.Location.Position, distance);
		}

		public static List<T> FindAround<T>(this Pos self, float distance)
		{
			List<T> cache = new List<T>();
			FindAround(self, distance, cache);
			return cache;
		}

		/// <summary>
		/// Clears l first, so a reused list holds only this query's results. With no physics world
		/// the list stays empty.
		/// </summary>
		public static void FindAround<T>(this Pos self, float distance, List<T> l)
		{
			l.Clear();
			
			var farseerWorld = World.Cmp<FarseerWorld>();
			if (farseerWorld == null)
				return;

			List<Fixture> fixtures = new List<Fixture>();
			farseerWorld.QuerySphere(self, distance, fixtures);

			if (fixtures.Count == 0)
				return;

			bool isEntity = typeof(T) == typeof(Entity);
			var doneEntities = new HashSet<int>();
			
			foreach (Fixture fixture in fixtures)
			{
				FarseerInfo info = fixture.Body.UserData as FarseerInfo;
				if (info == null)
					continue;
				// One entity can own several fixtures, and the id set keeps only the first one.
				if (!doneEntities.Add(info.Entity.Id))
					continue;
				
				if (isEntity)
				{
					// T is cast through object because a generic T cannot be cast to Entity
					// directly.
					l.Add((T) (object) info.Entity);
				}
				else
				{
					var i = info.Entity.Cmp<T>();
					if (i != null)
						l.Add(i);
				}
			}
		}

		public static Pos FindNearestWalkableNeighbour(this Entity entity, Pos from)
		{
			return FindNearestWalkableNeighbour(entity, from, false);
		}
		
		public static Pos FindNearestWalkableNeighbour(this Entity entity, Pos from, bool dungeonCostlyIsUnwalkable)
		{
			// When from is not walkable, the 0.75-scaled offsets are tested and the walkable one
			// closest to from is returned.
			if (entity.IsWalkable(from, dungeonCostlyIsUnwalkable))
				return from;

			var walkable = new List<Pos>(neighbourDeltas.Length);
			for (int i = 0; i < neighbourDeltas.Length; i++)
			{
				var pos = neighbourDeltas[i] * 0.75f + from;
				if (entity.IsWalkable(pos, dungeonCostlyIsUnwalkable))
					walkable.Add(pos);
			}
			return walkable.MinItem(a => a.DistanceSq(from));
		}

		/// <summary>
		/// Returns Pos.Zero when there is no region or no open cell in the offset table. Walls are
		/// read from the enemy cost field.
		/// </summary>
		public static Pos FindNearestWalkableInLargeArea(this Pos from)
		{
			Region region = Region.GetRegion(from);
			if (region == null)
				return Pos.Zero;

			if (neighbourDeltasLarge == null)
				CreateNeighbourDeltasLarge();

			var costField = region.CostFieldEnemy;
			
			var start = from.ToNavCell(costField.Bounds.Start);
			if (!costField.IsWall(start))
				return from;
			
			Tile size = costField.Bounds.Size;
			
			// The table is sorted nearest first, so the first in-bounds cell that is not a wall is
			// the closest one.
			for (int i = 0; i < neighbourDeltasLarge.Count; i++)
			{
				var cell = new NavCell(start.X + neighbourDeltasLarge[i].X, start.Z + neighbourDeltasLarge[i].Z);
				if (!cell.IsValid(size) || costField.IsWall(cell))
					continue;
				
				return cell.GetCenter(costField.Bounds.Start);
			}
			return Pos.Zero;
		}

		private static void CreateNeighbourDeltasLarge()
		{
			// Offsets run from -40 to 39 on each axis. Only cells whose GetCenter() length is at
			// most 30 are kept.
			int size = MathEx.RoundToInt(40f);
			neighbourDeltasLarge = new List<NavCell>();
			for (int z = -size; z < size; z++)
			{
				for (int x = -size; x < size; x++)
				{
					var n = new NavCell(x, z);
					var dist = n.GetCenter().Length;
					if (dist > 30f)
						continue;

					neighbourDeltasLarge.Add(n);
				}
			}

			// Sorting by center length makes the scan in FindNearestWalkableInLargeArea return the
			// nearest open cell first.
			neighbourDeltasLarge.Sort((c1, c2) => c1.GetCenter().Length.CompareTo(c2.GetCenter().Length));
		}
	}
}
