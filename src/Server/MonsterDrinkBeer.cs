/*
 * Makes a thirsty creature walk to beer barrels and drink one unit at a time, which heals it and
 * lowers its thirst. It stops when it is no longer thirsty, when no barrel can be found, or when
 * the barrel count from a dropped beer runs out. EffectivePriority calls FindAndSetNearestBarrel,
 * which caches nearestBarrel; PerformAll then reserves that barrel, walks to it, pays one unit and
 * plays the drink. OnPush and OnPop pair the changes to NoThirstGeneration and release any
 * reservation left over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class MonsterDrinkBeer : MonsterActivity, IActivityPerformAll, IBrainDescription
	{
		[Persist]
		[Hidden]
		private Pos nearestBarrel;

		[Persist]
		[Hidden]
		private Pos currentBarrel;

		[Persist]
		[Hidden]
		private CurrencyReserveToken barrelToken;
	
		[Persist]
		private float healAmount = 15f;

		[Persist]
		[Hidden]
		public int evilInterestBarrels;

		[Persist]
		[Hidden]
		private bool informedPlayerAboutNoBeer;

		[Synch]
		private Pos drinkBeerBarrel;

		public Pos DrinkBeerBarrel { get { return drinkBeerBarrel; } set { this.SynchSet(value, ref drinkBeerBarrel); } }

		public override float BasePriority
		{
			get
			{
				return Constants.Instance.PriorityBeer;
			}
		}

		public HordeCommonBrainData Data { get { return Entity.Cmp<HordeCommonBrainData>(); } }

		public EventRegistrar OnAfterDrinkBeer
		{
			get { return new EventRegistrar(this, "OnAfterDrinkBeer"); }
		}

		public static EventRegistrar<EventManager.SenderOnly<Entity>, Entity> OnDrinkBeer { get { return new EventRegistrar<EventManager.SenderOnly<Entity>, Entity>(null, "OnDrinkBeer"); } }

		public override float EffectivePriority
		{
			get
			{
				if (!IsStillThirsty)
				{
					return 0f;
				}

				// Below 100 percent thirst, the activity keeps its priority only while it is
				// already running or holds an evil interest.
				if (Data.ThirstPercent < 100f && !Running && !HasEvilInterest)
				{
					return 0f;
				}

				if (FindAndSetNearestBarrel() == global::Pos.Zero)
				{
					if (!informedPlayerAboutNoBeer)
					{
						NotificationManager notification = Entity.GetManager<NotificationManager>(false);
						if (notification != null)
						{
							notification.Notify(NotificationType.CreatureThirsty, Entity, null);
							informedPlayerAboutNoBeer = true;
						}
					}

					return 0f;
				}

				return base.EffectivePriority;
			}
		}

		private Pos FindAndSetNearestBarrel()
		{
			// A barrel whose reservation is still available is kept, so a drink in progress does
			// not switch to a nearer pile; nearestBarrel is left as it was in that case.
			if (IsCurrentBarrelDrinkable())
			{
				return currentBarrel;
			}

			BeerManager manager = Entity.GetManager<BeerManager>();
			nearestBarrel = manager.FindClosestUnreservedPileWithCurrency(Entity.Location.Position);
			return nearestBarrel;
		}

		private bool IsCurrentBarrelDrinkable()
		{
			if (currentBarrel == Pos.Zero)
			{
				return false;
			}

			if (barrelToken == null)
			{
				return false;
			}

			return barrelToken.IsAvailable;
		}

		public override void OnPush()
		{
			base.OnPush();
			Data.NoThirstGeneration.Increment();
			DrinkBeerBarrel = Pos.Zero;
			if (barrelToken != null)
			{
				barrelToken.Dispose();
			}

			barrelToken = null;
		}

		public IEnumerable<BrainInstruction> PerformAll()
		{
			while (IsStillThirsty)
			{
				currentBarrel = nearestBarrel;
				barrelToken = Entity.GetManager<BeerManager>().Reserve(currentBarrel.ToTile(), 1f);
				// When no reservation can be made, the brain waits one second and then aborts the
				// activity.
				if (barrelToken == null || !barrelToken.IsAvailable)
				{
					Warn("Failed to reserve a token for position {0}", currentBarrel);
					yield return Wait(1f);
					yield return Abort("Failed to reserve a token for position " + currentBarrel);
				}

				// The walk stops as soon as the reservation is lost, checked every 0.4 seconds.
				Mover.Thought.Every(0.4f).Unless(IsCurrentBarrelDrinkable).Stop();
				yield return Move(currentBarrel, 0.4f);
				if (!IsCurrentBarrelDrinkable())
				{
					Log("nearest barrel not drinkable anymore.");
					if (FindAndSetNearestBarrel() == Pos.Zero)
					{
						Log("...and could not find any other barrel.");
						yield break;
					}

					continue;
				}

				barrelToken.Dispose();
				barrelToken = null;

				DrinkBeerBarrel = currentBarrel;
				float amount = 1f;
				Entity.GetManager<BeerManager>().PayFrom(currentBarrel.ToTile(), ref amount, Entity);
				// If PayFrom leaves amount at 1 or more, no beer was taken, and the loop tries
				// another barrel.
				if (amount >= 1f)
				{
					if (FindAndSetNearestBarrel() == Pos.Zero)
					{
						break;
					}

					continue;
				}

				OnDrinkBeer.Raise(Entity);

				float approxLength = Entity.ServerAnimation.GetRandomAnimation("drink_beer", false).EffectiveLength;
				if (approxLength < 0f)
				{
					approxLength = 0f;
				}

				yield return Wait(approxLength);
				Data.Thirst -= 1f;
				if (healAmount > 0f && Entity.Combat != null)
				{
					// The popup shows the change read back from Health, so a setter that limits
					// health shows the smaller real gain.
					float before = Entity.Combat.Health;
					Entity.Combat.Health += healAmount;
					float value = Entity.Combat.Health - before;
					if (value > 0f)
					{
						RPopup.FloatingNumberOn(Entity, value, FloatingNumber.Health);
					}
				}

				DrinkBeerBarrel = Pos.Zero;
				// With 3 barrels from a drop, the third drink brings the count to 0, ends the
				// interest and leaves the loop.
				if (evilInterestBarrels > 0)
				{
					evilInterestBarrels--;
					if (evilInterestBarrels == 0)
					{
						StopEvilInterest();
						break;
					}
				}

				if (FindAndSetNearestBarrel() == Pos.Zero)
				{
					break;
				}
			}
		}

		public override void OnPop()
		{
			base.OnPop();
			Data.NoThirstGeneration.Decrement();
			DrinkBeerBarrel = Pos.Zero;
			currentBarrel = Pos.Zero;
			StopEvilInterest();
			// Passing true skips the anger increases, so popping can only reset anger once thirst
			// and debt are settled.
			ThinkBrainBase thinkBrainBase = Entity.Cmp<ThinkBrainBase>();
			if (thinkBrainBase != null)
			{
				thinkBrainBase.DoTestAnger(true);
			}

			if (barrelToken != null)
			{
				barrelToken.Dispose();
			}

			barrelToken = null;
			informedPlayerAboutNoBeer = false;
		}

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			if (isNewCreated)
			{
				EvilHandPickup pickup = Entity.Cmp<EvilHandPickup>();
				if (pickup != null)
				{
					pickup.OnDecideEvilInterest.Register(OnDecideEvilInterestBarrel);
				}
			}
		}

		protected override void OnDecideEvilInterestRoom(EvilHandPickup.DecideEvilInterest decider)
		{
			// Room targets are skipped for a creature that is barely thirsty and has taken no
			// damage.
			if (Data.Thirst <= 0.1f && Combat.DamageTaken <= 0f)
			{
				return;
			}

			base.OnDecideEvilInterestRoom(decider);
		}

		private void OnDecideEvilInterestBarrel(EvilHandPickup.DecideEvilInterest decider)
		{
			if (Data.Thirst < 0.1f && Combat.DamageTaken == 0f)
			{
				return;
			}

			CurrencyPile closestBeer = BrainUtils.FindNearest(Entity, World.CmpList<CurrencyPile>(Entity.Owner).Where(IsDrinkableAndNearby));
			if (closestBeer == null)
			{
				return;
			}

			float dist = closestBeer.Entity.Location.Position.Distance(Entity.Location.Position);
			if (dist < Constants.Instance.EvilInterestDistance)
			{
				decider.Register(dist, closestBeer.Entity, OnEvilInterest);
			}
		}

		private bool IsDrinkableAndNearby(CurrencyPile pile)
		{
			if (pile.Current == 0f)
			{
				return false;
			}

			Pos pos = pile.Entity.Location.Position;
			if (!pos.InRange(Entity.Location.Position, Constants.Instance.EvilInterestDistance))
			{
				return false;
			}

			EvilHandPickup pickup = pile.Entity.Pickup;
			if (pickup == null || pickup.PickupType != EvilHandPickupTypeEn.Beer)
			{
				return false;
			}

			return true;
		}

		public override Type RoomTypeForEvilInterest
		{
			get
			{
				return typeof(Brewery);
			}
		}

		public bool IsStillThirsty
		{
			get
			{
				// The test has three tiers: a pending barrel count always wants a drink; while
				// running or interested, any thirst above 0 counts; otherwise thirst must reach
				// 100 percent. At Thirst 2 and 80 percent, an idle creature is not thirsty but a
				// running one keeps drinking.
				if (evilInterestBarrels > 0)
				{
					return true;
				}

				if (HasEvilInterest || Running)
				{
					return Data.Thirst > 0f;
				}

				return Data.ThirstPercent >= 100f;
			}
		}

		public ActivityInfo ActivityInfo
		{
			get
			{
				return new ActivityInfo
				{
					ActivityDescription = Loca.activity_beer,
					ActivityType = Data.IsStriking ? ActivityTypeEn.Angry : ActivityTypeEn.DrinkBeer
				};
			}
		}
	}
}
