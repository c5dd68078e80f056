/*
 * Keeps a creature posted in the guard room it was dropped into. On putdown, the room under the
 * creature is asked to accept it; on pickup, disposal or a kick, the assignment is removed. While
 * an assignment exists, the activity moves between guard positions every 5 to 8 seconds with the
 * weapon drawn, and it stops once the assignment becomes invalid. hasRequestedWeaponDrawn keeps
 * each WeaponDrawn increment matched by one decrement.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[Hidden]
	public class MonsterGuardRoom : MonsterActivity, IComponentCreationCallbackLate, IActivityPerformAll, IBrainDescription
	{
		[Hidden]
		[Persist]
		private GuardRoom assigned;

		[Hidden]
		[Persist]
		private bool hasRequestedWeaponDrawn;

		/// <summary>
		/// Popup text shown to the owner when the room refuses the creature.
		/// </summary>
		[Persist]
		public Loca.Entry roomFullLoca;

		public override float BasePriority
		{
			get
			{
				return Constants.Instance.PriorityGuardRoom;
			}
		}

		public override float EffectivePriority
		{
			get
			{
				if (NoGuardRoomAssigned())
				{
					return 0f;
				}

				return base.EffectivePriority;
			}
		}

		public override Type RoomTypeForEvilInterest
		{
			get
			{
				return typeof(GuardRoom);
			}
		}

		private bool NoGuardRoomAssigned()
		{
			return !assigned.IsValid();
		}

		public override void OnPush()
		{
			base.OnPush();
			Thought.When(NoGuardRoomAssigned).Stop();
			Room room = Room.Get(Entity.Location.Tile);
			// A creature already standing in its assigned room draws the weapon at once; otherwise
			// PerformAll draws it after the first move.
			if (room != null && room.Entity.Cmp<GuardRoom>() == assigned)
			{
				Combat.WeaponDrawn.Increment();
				hasRequestedWeaponDrawn = true;
				return;
			}

			hasRequestedWeaponDrawn = false;
		}

		public override void OnPop()
		{
			base.OnPop();
			if (hasRequestedWeaponDrawn)
			{
				Combat.WeaponDrawn.Decrement();
				hasRequestedWeaponDrawn = false;
			}
		}

		public void KickFromRoom()
		{
			RemoveGuardRoomAssignment();
			if (Running)
			{
				// A running activity is interrupted through a triggered brainwash once the
				// assignment is gone.
				Thought.WhenTriggered("KickedFromRoom").DoBrainWash().Trigger();
			}
		}

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			if (isNewCreated)
			{
				EvilHandPickup pickup = Entity.Pickup;
				if (pickup != null)
				{
					pickup.Pickup.Register0(RemoveGuardRoomAssignment);
					pickup.Putdown.Register0(CheckGuardRoomAssignment);
				}
			}
		}

		private void CheckGuardRoomAssignment()
		{
			GuardRoom guardRoom = Room.Get<GuardRoom>(Entity.Location.Tile);
			if (guardRoom != null)
			{
				// Whether the creature holds an evil interest is passed to the room along with the
				// request to be added.
				if (guardRoom.TryAddGuardRoomMonster(this, HasEvilInterest))
				{
					assigned = guardRoom;
					return;
				}

				RPopup.Add(Entity.Owner, roomFullLoca);
			}
		}

		private void RemoveGuardRoomAssignment()
		{
			if (assigned.IsValid())
			{
				assigned.RemoveGuardRoomMonster(this);
			}

			assigned = null;
		}

		public override void Dispose()
		{
			base.Dispose();
			RemoveGuardRoomAssignment();
		}

		public IEnumerable<BrainInstruction> PerformAll()
		{
			// This loops without end; leaving it relies on the Stop set up in OnPush.
			for (;;)
			{
				Pos pos = assigned.GetNiceGuardPosition();
				yield return MoveIfPossible(pos, 0f);
				if (!hasRequestedWeaponDrawn)
				{
					Combat.WeaponDrawn.Increment();
					hasRequestedWeaponDrawn = true;
				}

				yield return Wait(RandomUtil.NextFloat(5f, 8f));
			}
		}

		public void OnEndCreateLate(bool isNewCreated)
		{
			// After loading, the persisted room is asked again to accept the creature, and a
			// refusal drops the assignment.
			if (assigned.IsValid() && !assigned.TryAddGuardRoomMonster(this, false))
			{
				assigned = null;
			}
		}

		public ActivityInfo ActivityInfo
		{
			get
			{
				return new ActivityInfo
				{
					ActivityDescription = Loca.activity_guardroom,
					ActivityType = ActivityTypeEn.GuardRoom
				};
			}
		}
	}
}
