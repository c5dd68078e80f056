/*
 * Base class for creature activities that the evil hand can steer. When a held creature is
 * dropped, it can offer positions in a matching room as targets, and the target that is accepted
 * is stored as the entity of evil interest. While that entity is set, priority rises by 100 and a
 * timed event clears it after EvilInterestDuration. StopEvilInterest clears the target, cancels
 * that timer and is also hooked to pickup.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public abstract class MonsterActivity : Activity
	{
		[AllowNull]
		[Hidden]
		[Persist]
		public Entity EntityOfEvilInterest;

		public abstract float BasePriority { get; }

		protected ServerAnimation Controller { get { return Entity.Cmp<ServerAnimation>(); } }

		public CommonBrainData Data { get { return Entity.Cmp<CommonBrainData>(); } }

		public virtual Type RoomTypeForEvilInterest
		{
			get
			{
				return null;
			}
		}

		public bool HasEvilInterest
		{
			get
			{
				return EntityOfEvilInterest != null;
			}
		}

		public virtual float EffectivePriority
		{
			get
			{
				if (BasePriority == 0f)
				{
					return 0f;
				}

				// A base priority of zero stays zero; otherwise, for example, 20 becomes 120 while
				// an interest is held.
				return BasePriority + (EntityOfEvilInterest == null ? 0 : 100);
			}
		}

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			if (isNewCreated)
			{
				EvilHandPickup pickup = Entity.Pickup;
				// The handlers are registered only for new entities that have both a room type and
				// a pickup component.
				if (RoomTypeForEvilInterest != null && pickup != null)
				{
					pickup.OnDecideEvilInterest.Register(OnDecideEvilInterestRoom);
					pickup.Pickup.Register0(StopEvilInterest);
				}
			}
		}

		public void StopEvilInterest()
		{
			if (HasEvilInterest)
			{
				DoStopEvilInterest();
				AI.Updater.RemoveEvent(OnStopEvilInterest);
			}
		}

		protected virtual void DoStopEvilInterest()
		{
			EntityOfEvilInterest = null;
		}

		protected virtual void DoStartEvilInterest()
		{
		}

		protected virtual void OnDecideEvilInterestRoom(EvilHandPickup.DecideEvilInterest decider)
		{
			Room room = Room.Get(Entity.Location.Tile);
			IComponent cmp;
			IEvilInterestRoomChecker checker;
			if (room == null)
			{
				cmp = null;
			}
			else
			{
				cmp = room.Entity.Cmp(RoomTypeForEvilInterest);
			}

			if (cmp == null)
			{
				return;
			}

			checker = cmp as IEvilInterestRoomChecker;
			if (checker == null || !checker.CanFullfillEvilInterest(Entity))
			{
				return;
			}

			foreach (Pair<IEnumerable<Pos>, Entity> pair in checker.GetEntitiesOfEvilInterest())
			{
				foreach (Pos pos in pair.First)
				{
					// Each room position is scored as its distance plus 100, so a position 5 away
					// registers as 105, while the beer barrel handler registers plain distance.
					decider.Register(Entity.Location.Position.Distance(pos) + 100f, pair.Second, OnEvilInterest);
				}
			}
		}

		public void OnEvilInterest(Entity entityOfInterest)
		{
			Log("Show EvilInterest in {0}", entityOfInterest);
			// Any previous interest and its timer are cleared first, so only one timed stop is
			// ever pending.
			StopEvilInterest();
			EntityOfEvilInterest = entityOfInterest;
			DoStartEvilInterest();
			AI.Updater.AddTimedEvent(OnStopEvilInterest, Constants.Instance.EvilInterestDuration);
			HordeHiredThink horde = Entity.Cmp<HordeHiredThink>();
			if (horde != null)
			{
				horde.CheckHasBetterActivity();
			}
		}

		private void OnStopEvilInterest(float timeLeft, Updater.TimedEvent timedEvent)
		{
			DoStopEvilInterest();
		}
	}
}
