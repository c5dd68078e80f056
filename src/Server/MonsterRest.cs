/*
 * Lets an undead monster rest at a personal resting place it builds inside a FinalRestingPlace
 * room. EffectivePriority gates the activity on a full resting need and on having a ready,
 * reachable resting place, and building that place is a side effect of the check. While the walk
 * brain reports the monster as working at the place, a thought lowers Data.Resting once per second
 * until it reaches zero, which stops the activity.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    internal class MonsterRest : MonsterActivity, IActivityPerform, IBrainDescription
    {
        /// <summary>
        /// Looked up on every access; used for the resting counters and the NoRestingGeneration
        /// flag.
        /// </summary>
        public UndeadCommonBrainData Data
        {
            get { return Entity.Cmp<UndeadCommonBrainData>(); }
        }

        [EvilRequireComponent(typeof(RestingPlace)),
         EvilRequireComponent(typeof(Workstation)),
         Persist]
        private EntityTemplate restingPlaceTemplate;

        [Hidden, Persist]
        private RestingPlace restingPlace;

        private ProductionWalkBetweenWorkplaces animBrain;

        private bool isResting;

        /// <summary>
        /// Only the first resting place this monster builds starts out ready; TryFindInRoom clears
        /// the flag after any build, so later places start not ready and are shown.
        /// </summary>
        [Persist, Hidden] private bool newRestingPlaceIsBuiltReady = true;

        public override float BasePriority
        {
            get { return Constants.Instance.PriorityBeer; }
        }

        public ActivityInfo ActivityInfo
        {
            get
            {
                return new ActivityInfo
                {
                    ActivityType = ActivityTypeEn.Relax_Idle,
                    ActivityDescription = Loca.activity_resting
                };
            }
        }

        public override System.Type RoomTypeForEvilInterest
        {
            get { return typeof (FinalRestingPlace); }
        }

        /// <summary>
        /// A new rest starts only when RestingPercent has reached 100, but a rest that is already
        /// running continues below that level. FindRestingPlace may build a place while this
        /// priority is being computed.
        /// </summary>
        public override float EffectivePriority
        {
            get
            {
                if (Data.RestingPercent < 100 && !Running)
                {
                    return 0;
                }

                if (!FindRestingPlace())
                {
                    return 0;
                }

                return base.EffectivePriority;
            }
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            // The walk brain's start and end events toggle isResting, and that flag gates the
            // once-per-second HandleResting thought.
            animBrain = Entity.CmpOrAdd<ProductionWalkBetweenWorkplaces>();
            animBrain.OnStartWorking.Register(OnStartWorking);
            animBrain.OnEndWorking.Register(OnEndWorking);
        }

        private void OnStartWorking()
        {
            isResting = true;
            if (restingPlace.IsValid())
            {
                restingPlace.ShowVisualization = true;
            }
        }

        private void OnEndWorking()
        {
            isResting = false;
        }

        private bool IsResting()
        {
            return isResting;
        }

        public override void OnPush()
        {
            base.OnPush();
            Thought.Every(1.00f).When(IsResting).Do(HandleResting).Quiet();
            // NoRestingGeneration is incremented with this activity as the key and decremented in
            // OnPop, so the two calls must stay paired.
            Data.NoRestingGeneration.Increment(this);

            // Two stop conditions on an invalid resting place: a 0.2 s polling one and one without
            // an interval.
            Thought.Every(0.2f).When(RestingPlaceInvalid).Stop();
            Thought.When(RestingPlaceInvalid).Stop();
        }

        public BrainInstruction Perform()
        {
            return Wait(animBrain, restingPlace.Entity.Cmp<Workstation>());
        }

        public override void OnPop()
        {
            base.OnPop();

            isResting = false;
            Data.NoRestingGeneration.Decrement(this);

            // A place is marked not ready only when resting finished, so a rest that was
            // interrupted can resume there.
            if (restingPlace.IsValid() && Data.Resting <= 0)
            {
                restingPlace.Ready = false;
            }
        }

        /// <summary>
        /// Each tick subtracts 1/RestingReduceSeconds times the player's speed factor. For example,
        /// with 60 seconds and factor 2, each tick removes 1/30, so a value of 1 runs out in 30
        /// one-second ticks.
        /// </summary>
        private BrainInstruction HandleResting()
        {
            float factor = 1;
            PlayerStats playerStats = Entity.GetManager<PlayerStats>();
            if (playerStats != null)
            {
                factor *= playerStats.RestingSpeedFactor;
            }
            Data.Resting -= 1.0f / Constants.Instance.RestingReduceSeconds * factor;
            if (Data.Resting <= 0)
            {
                return Stop();
            }
            return null;
        }

        /// <summary>
        /// An existing place must be ready and reachable. Otherwise every owned FinalRestingPlace
        /// is first tried without displacing anything, and only then with displacement allowed.
        /// </summary>
        private bool FindRestingPlace()
        {
            if (restingPlace.IsValid())
            {
                return restingPlace.Ready && Entity.IsReachable(restingPlace.Entity.Location.Position);
            }
            foreach (FinalRestingPlace rp in World.CmpList<FinalRestingPlace>(Entity.Owner))
            {
                if (TryFindInRoom(rp, false))
                {
                    return restingPlace.Ready;
                }
            }

            foreach (FinalRestingPlace rp in World.CmpList<FinalRestingPlace>(Entity.Owner))
            {
                if (TryFindInRoom(rp, true))
                {
                    return restingPlace.Ready;
                }
            }

            return false;
        }

        /// <summary>
        /// Overwrites restingPlace even when creation fails, leaving it invalid, which is why
        /// DoStartEvilInterest saves and restores the old value.
        /// </summary>
        private bool TryFindInRoom(FinalRestingPlace rp, bool displace)
        {
            Pos preferredPosition = Pos.Zero;
            // The spot where the monster stands is preferred only if it is inside a
            // FinalRestingPlace in its owner's home region; otherwise Pos.Zero is passed.
            if (Room.Get<FinalRestingPlace>(Entity.Location.Tile) != null && Entity.Region == Region.GetHomeRegion(Entity.Owner))
            {
                preferredPosition = Entity.Location.Position;
            }
            Entity restingPlaceEntity = rp.TryCreateRestingPlace(restingPlaceTemplate, preferredPosition, displace);
            restingPlace = restingPlaceEntity == null ? null : restingPlaceEntity.Cmp<RestingPlace>();
            if (restingPlace.IsValid())
            {
                restingPlace.Ready = newRestingPlaceIsBuiltReady;
                Entity.Log("Building my resting place {0} at {1} and its {2}ready", restingPlaceEntity,
                    restingPlaceEntity.Location.Position, restingPlace.Ready ? string.Empty : "not ");
                newRestingPlaceIsBuiltReady = false;
                if (!restingPlace.Ready)
                {
                    restingPlace.ShowVisualization = true;
                }
                return true;
            }
            return false;
        }

        private bool RestingPlaceInvalid()
        {
            return !restingPlace.IsValid();
        }

        protected override void OnDecideEvilInterestRoom(EvilHandPickup.DecideEvilInterest decider)
        {
            // Evil hand grab overrides "Resing when Bureau idle" behaviour
            if (!Data.IsValid() || Data.Resting == 0)
            {
                return;
            }

            var finalRestingPlace = Room.Get<FinalRestingPlace>(Entity.Location.Tile);
            if (finalRestingPlace == null)
            {
                return;
            }

            decider.Register(EvilActivityPriorities.Resting, finalRestingPlace.Entity, OnEvilInterest); ;
        }

        protected override void DoStartEvilInterest()
        {
            base.DoStartEvilInterest();

            // When the player directs the monster to a FinalRestingPlace, a new place is built
            // there. The old place is destroyed only if the new one is valid and different from
            // it.
            if (restingPlace.IsValid() && EntityOfEvilInterest.IsValid())
            {
                FinalRestingPlace rpOfInterest = EntityOfEvilInterest.Cmp<FinalRestingPlace>();
                if (rpOfInterest != null)
                {
                    RestingPlace oldRestingPlace = restingPlace;
                    restingPlace = null;
                    TryFindInRoom(rpOfInterest, false);
                    if (restingPlace.IsValid() && oldRestingPlace.IsValid() && oldRestingPlace != restingPlace)
                    {
                        World.Destroy(oldRestingPlace);
                    }
                    else
                    {
                        // Put it back. For slightly more sane debugging, we don't wanna change state, just because of evil interest
                        restingPlace = oldRestingPlace;
                    }
                }
            }
        }

        /// <summary>
        /// The resting place belongs to this activity and is destroyed with it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (restingPlace.IsValid())
            {
                World.Destroy(restingPlace);
            }
            restingPlace = null;
        }
    }
}
