/*
 * Runs while the unit is carried by the evil hand. Pushing clears Puppet orders and disables the
 * physics body, and popping re-enables it. Over its owner's dismiss hole, the unit offers the
 * throne room as an interest whose callback marks it for dismissal. When the putdown finishes, a
 * marked unit is destroyed on the next frame and UnitDismissed is raised.
 */
using System;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[Hidden]
	public class EvilHandCarriedBrain : Activity, IBrainDescription
	{
		[Hidden, Persist]
		bool dismiss = false;

        [NonSerialized]
        private FarseerBody body;

		public EvilHandCarriedBrain()
		{

		}

        public static EventRegistrar<Action<Entity>, Entity> UnitDismissed
        {
            get { return new EventRegistrar<Action<Entity>, Entity>(null, "UnitDismissed"); }
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            // The body is cached on every creation, including loads, because the field is not
            // serialized.
            body = Entity.Body;
            if (isNewCreated) {
                var pickup = Entity.Pickup;
                if (pickup != null) {
                    if (pickup.CanBeDismissed) {
                        pickup.OnDecideEvilInterest.Register(OnDecideEvilInterest);
                    }
                    pickup.PutdownFinished.Register0(OnPutdownFinished);
                }
            }
        }

        public override void OnPush()
        {
            base.OnPush();
            dismiss = false;
            var pootet = Entity.Cmp<Puppet>();
            if (pootet != null)
            {
                pootet.ClearOrders();
            }
            if (body != null)
            {
                // Disabled is counted per holder, so this Increment must be paired with the
                // Decrement in OnPop.
                body.Disabled.Increment(this);
            }
        }



        public override void OnPop()
        {
            base.OnPop();
            if (body != null)
            {
                body.Disabled.Decrement(this);
            }
        }

		
        void Suicide(float timeLeft, Updater.TimedEvent timedEvent)
        {
            World.Destroy(this);
        }

        void OnDecideEvilInterest(EvilHandPickup.DecideEvilInterest decider)
        {
            if (ThroneRoom.IsInsideDismissHole(Entity.Owner, Entity.Location.Position)) {
                ThroneRoom throneRoom = World.CmpList<ThroneRoom>(Entity.Owner).FirstOrDefault();
                // Registered with priority 0 and aim as the callback. The throne room entity is
                // null when the owner has none.
                decider.Register(0, throneRoom == null ? null : throneRoom.Entity, aim, null);
            }
        }

        void OnPutdownFinished()
        {
            if (Entity.Brain != null)
                Entity.Brain.CheckBrain();
            // OnPush resets dismiss, so only a putdown that follows an aim during this carry
            // destroys the unit. Firing a striking unit also sets an achievement.
            if (dismiss && Entity.Pickup.CanBeDismissed) {
                CommonBrainData commonBrainData = Entity.Cmp<CommonBrainData>();
                if (commonBrainData != null && commonBrainData.IsStriking)
                    RGlobalPlatformManager.SetAchievement(Entity.Owner, SteamAchievement.ACH_fireanangrymonster);
                // Destruction is deferred to the next frame instead of happening inside the
                // putdown callback.
                AI.Updater.AddNextFrame(Suicide);
                UnitDismissed.Raise(Entity);
            }
        }

		public ActivityInfo ActivityInfo
		{
			get
			{
				return new ActivityInfo { ActivityDescription = Loca.activity_evil_hand, ActivityType = ActivityTypeEn.EvilHandCarried };
			}
		}

        void aim(Entity e)
        {
            dismiss = true;
            RPopup.FloatingTextOn(Entity, Loca.quip_fire);
            RSoundManager.PlaySound(Entity.Owner, Entity, "unit_dismiss", false);
        }
    }
}
