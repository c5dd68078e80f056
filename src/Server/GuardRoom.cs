/*
 * Holds the list of monsters guarding a room and keeps the list size within the room collection's
 * capacity, truncated to an int. Adding succeeds when the monster is already listed or there is
 * space; a forced add into a full room first kicks a random guard. After fresh creation,
 * workstation creation and tile-area changes run PreventOvercrowding, which kicks random guards
 * until the count fits. The room draws unit interest only when capacity is at least 1, and it
 * offers the centers of all its tiles.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Seltalia.Shared;
using SeltaliaAsync.Evil;


namespace Seltalia.Server
{
	/// <summary>
	/// Monsters standing in this room may be attacked.
	/// Used as marker for RAIG behaviour, to make enemies guard certain parts of a map.
	/// </summary>
	[EvilRequireComponent(typeof(RoomCollection))]
	public class GuardRoom : IEvilInterestRoomChecker, IComponent, IComponentCreationCallback, IRoom, IValidatableObject
	{
		[Synch]
		List<MonsterGuardRoom> guardingMonsters = new List<MonsterGuardRoom>();

		public Entity Entity { get; private set; }

		[NonSerialized]
		private RoomCollection roomCollection;




		public Pos GetNiceGuardPosition()
		{
			return Entity.Area.GetRandomFreeSpot();
		}

		public void RemoveGuardRoomMonster(MonsterGuardRoom guard)
		{
			guardingMonsters.Remove(guard);
			Dirty_GuardRoom.GuardingMonsters(this, guardingMonsters);
		}

		public bool TryAddGuardRoomMonster(MonsterGuardRoom guard, bool force)
		{
			if (guardingMonsters.Contains(guard))
				return true;

			if (!IsFull() || force)
			{
				// A forced add into a full room keeps the count at capacity: with capacity 3 and 3
				// guards, one is kicked and the new one added.
				if (IsFull())
					KickOneMonster();

				guardingMonsters.Add(guard);
				Dirty_GuardRoom.GuardingMonsters(this, guardingMonsters);
				return true;
			}

			return false;
		}

		private void KickOneMonster()
		{
			if (guardingMonsters.Count == 0)
				return;

			var toKick = guardingMonsters.RandomItem();
			toKick.KickFromRoom();
			guardingMonsters.Remove(toKick);
		}

		private void PreventOvercrowding()
		{
			// Clamping to 0 lets the loop end at an empty list. For example, a capacity of -1
			// kicks every guard and stops at a count of 0, and 2.7 keeps 2.
			var maxMonsters = Math.Max(0, (int)roomCollection.Capacity);
			while (guardingMonsters.Count > maxMonsters)
				KickOneMonster();
		}

		private bool IsFull()
		{
			// The int cast truncates, so with a capacity of 2.9 and 2 guards the room counts as
			// full.
			return guardingMonsters.Count >= (int)roomCollection.Capacity;
		}



		// creator
		public void OnEndCreate(bool isNewCreated)
		{
			roomCollection = Entity.Cmp<RoomCollection>();
			if(isNewCreated) {
				roomCollection.OnWorkstationCreated.Register(PreventOvercrowding);
				Entity.Area.TileAreaChanged.Register0(PreventOvercrowding);
			}
		}

		
		public bool CanFullfillEvilInterest(Entity unit)
		{
			return (int)roomCollection.Capacity > 0;
		}

		public IEnumerable<Pair<IEnumerable<Pos>, Entity>> GetEntitiesOfEvilInterest()
		{
			yield return Pair.Create(Entity.Area.Tiles.Select(t=>t.Center), Entity);
		}
	}
}
