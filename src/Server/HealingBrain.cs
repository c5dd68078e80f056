/*
 * Sends a damaged creature to its owner's hospital bed and heals it there on a timer. Priority
 * comes from missing health, but is 0 with no damage or no free bed, and it is frozen at the value
 * it had when healing began. After the walk brain reports arrival, the bed becomes the active bed
 * and a periodic heal tick starts, unless the bed needs a worker to heal. Everything is undone in
 * OnPop: thirst suppression, the walk callback, the bed's working flag and both bed references.
 * Periodic thoughts stop the brain once the bed stops being usable or there is nothing left to
 * heal.
 */
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [Hidden]
    [AutoAddComponent(typeof(ProductionWalkBetweenWorkplaces))]
    public class HealingBrain : MonsterActivity, IActivityPerform, IBrainDescription
    {
        /// <summary>
        /// Bed chosen for this stay; only refreshed by HasFreeBed while the brain is not running,
        /// so it stays fixed during a stay.
        /// </summary>
        [Persist]
        [Hidden]
        public HospitalBed SuggestedBed;

        /// <summary>
        /// Set to SuggestedBed only once the unit has actually arrived and started working; used to
        /// tick healing and to clear the bed's working flag.
        /// </summary>
        [Hidden]
        [Persist]
        private HospitalBed activeBed;

        /// <summary>
        /// Synced flag that becomes true on the first heal tick and false again in OnPop.
        /// </summary>
        [Synch]
        [Persist]
        [Hidden]
        private bool isActiveHealing;

        /// <summary>
        /// When true, arrival does not start the heal timer, so healing here relies on something
        /// else.
        /// </summary>
        [Persist]
        [Constant]
        public bool NeedsWorkerToHeal;

        #region Non persistent fields

        private ProductionWalkBetweenWorkplaces animBrain;

        #endregion

        #region Priority

        /// <summary>
        /// Set to -1 while not healing; any value 0 or above is the priority latched at push time.
        /// </summary>
        [Hidden]
        [Persist]
        private float priorityWhenStartedHealing = -1;

        public override float BasePriority
        {
            get
            {
                // Missing health as a percentage; at 30 percent health this gives 70.
                return 100 - Combat.HealthPercent;
            }
        }

        public override float EffectivePriority
        {
            get
            {
                if (Combat.DamageTaken <= 0.0f) return 0; // no damage to heal? then we don't want to heal any way...
                if (!HasFreeBed()) return 0;  // no free space in hospital, no need for healing...
                // Latching the start priority stops healing from falling below other activities as
                // health comes back.
                if (Running && priorityWhenStartedHealing >= 0) return priorityWhenStartedHealing; // won't fall out of hospital

                return base.EffectivePriority;  // caluclate normal, anger or damage taken
            }
        }

        private bool IsActiveHealing
        {
            get { return isActiveHealing; }
            set { Set(ref isActiveHealing, value); }
        }

        protected bool HasFreeBed()
        {
            // The current suggestion wins if it is still valid, has room and can be reached.
            if (BedIsValid()) return true;
            if (NoFreeBed(Owner)) return false;
            // Only searches for a new nearest bed with space while idle, so a running stay keeps
            // its bed.
            if (!Running)
                SuggestedBed = this.FindNearest(World.CmpList<HospitalBed>(Entity.Owner).Where(h => h.HasSpace(Entity)));
            return SuggestedBed.IsValid();
        }

        /// <summary>
        /// Returns true when none of the owner's beds reports space when asked with no specific
        /// unit.
        /// </summary>
        public static bool NoFreeBed(OwnerEn owner)
        {
            foreach (var hospitalBed in World.CmpList<HospitalBed>(owner))
            {
                if (hospitalBed.HasSpace(null)) return false;
            }
            return true;
        }
        #endregion

        #region IComponent Implementations

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            animBrain = Entity.CmpOrAdd<ProductionWalkBetweenWorkplaces>();
        }

        #endregion
        #region Events

        public override void OnPush()
        {
            base.OnPush();
            // Stops the stay within half a second once the suggested bed is gone, full or
            // unreachable.
            Thought
                .Every(.5f)
                .Unless(BedIsValid)
                .Stop();

            Thought
                .Every(.6f)
                .Unless(ShouldHeal)
                .Stop();

            // Horde creatures stop getting thirsty while healing; OnPop decrements the same
            // counter.
            if (Data is HordeCommonBrainData)
                ((HordeCommonBrainData)Data).NoThirstGeneration.Increment();

            // Uses the base computation so the latch in EffectivePriority records the real start
            // value, not an earlier latched one.
            priorityWhenStartedHealing = base.EffectivePriority;

            animBrain.OnStartWorking.Register(OnStartWorking);
        }

        private void OnStartWorking()
        {
            activeBed = SuggestedBed;
            // Unregistered right away so arrival is handled only once per stay.
            animBrain.OnStartWorking.Unregister(OnStartWorking);

            // if isn't going to wait for one, we are healing...
            if(!NeedsWorkerToHeal) Thought
                .Every(Constants.Instance.HealingIntervalHospital)
                .Do(HandleHealingInBed)
                .Quiet();

            if (activeBed.IsValid())
            {
                Workstation bedWorkstation = activeBed.Entity.Cmp<Workstation>();
                // Marks this unit as working at the bed's workstation; OnPop clears the same flag.
                if (bedWorkstation != null) bedWorkstation.SetWorkingHere(Entity, true);
            }
        }

        #endregion

        #region Helpers

        protected virtual bool ShouldHeal()
        {
            return Combat.DamageTaken > 0;
        }

        private bool BedIsValid()
        {
            return SuggestedBed.IsValid()
                && SuggestedBed.HasSpace(Entity)
                && Entity.IsReachable(SuggestedBed.Entity.Location.Position);
        }

        /// <summary>
        /// Checks the bed's workplaces. If one is empty or already held by this unit, it walks to
        /// the bed through the walk brain. If none is, it clears the first occupant with more than
        /// 1 health and walks there. If no occupant qualifies, it waits 5 seconds and retries.
        /// </summary>
        public BrainInstruction Perform()
        {
            if (!SuggestedBed.IsValid()) return Abort();

            bool allFree = true;

            foreach (var workplace in SuggestedBed.Entity.Cmp<Workstation>().Workplaces)
            {
                if (workplace.CurrentUnit == null || workplace.CurrentUnit == Entity)
                {
                    allFree = false;
                    break;
                }
            }

            if (allFree)
            {
                foreach (var workplace in SuggestedBed.Entity.Cmp<Workstation>().Workplaces)
                {
                    if (workplace.CurrentUnit.Combat.Health > 1)
                    {
                        workplace.CurrentUnit = null;
                        allFree = false;
                        break;
                    }
                }
            }

            // Waiting on the walk brain with the bed's workstation keeps walking and idling on the
            // same animation set.
            if (allFree) return Wait(5);
            // Doing it this way, so we transition from walk to idle with the same kind of animation
            return Wait(animBrain, SuggestedBed.Entity.Cmp<Workstation>());
        }

        public override void OnPop()
        {
            base.OnPop();
            // Resets the latch so the next stay records a fresh priority.
            priorityWhenStartedHealing = -1;
            if (Data is HordeCommonBrainData)
                ((HordeCommonBrainData)Data).NoThirstGeneration.Decrement();
            StopEvilInterest();
            animBrain.OnStartWorking.Unregister(OnStartWorking);
            IsActiveHealing = false;
            if (activeBed.IsValid())
            {
                Workstation bedWorkstation = activeBed.Entity.Cmp<Workstation>();
                if (bedWorkstation != null)
                    bedWorkstation.SetWorkingHere(Entity, false);
            }
            activeBed = null;
            SuggestedBed = null;
        }

        /// <summary>
        /// One heal tick. Health per second is scaled by hospital speed, room efficiency and the
        /// tick interval. With 2 per second, speed 1.5, efficiency 1 and interval 0.5, health rises
        /// by 1.5.
        /// </summary>
        public virtual BrainInstruction HandleHealingInBed()
        {
            // The bed was lost, so the brain stops.
            if (!activeBed.IsValid()) return Stop();
            // after the bed worker is done this may changed?
            var hospital = Room.Get<Hospital>(activeBed.Entity.Location.Tile);
            if (!hospital.IsValid()) return Abort("We are in a valid bed outside a hospital!?");

            float previousHealth = Combat.Health;
            float artefactBoost = Entity.GetManager<PlayerStats>().HospitalHealingBaseHealthPerSecond;
            // Multiplying by the interval turns the per-second rate into the amount for this tick.
            artefactBoost = artefactBoost * (hospital.SpeedupFactor * hospital.Entity.Cmp<Room>().EfficiencyFactor * Constants.Instance.HealingIntervalHospital);
            float healthBeforeHealing = Combat.Health;
            Combat.Health = Combat.Health + artefactBoost;
            // The popup shows the change actually applied to health, not the computed boost.
            RPopup.FloatingNumberOn(Entity, Combat.Health - healthBeforeHealing, FloatingNumber.Health);
            IsActiveHealing = true;
            return null;
        }

        #endregion

        #region EvilInterrupt

        public override System.Type RoomTypeForEvilInterest { get { return typeof(Hospital); } }

        protected override void OnDecideEvilInterestRoom(EvilHandPickup.DecideEvilInterest decider)
        {
            // When the hand drops the creature, the nearest own bed is offered as a target if it
            // is within EvilInterestDistance.
            var bed = this.FindNearest<HospitalBed>(World.CmpList<HospitalBed>(Entity.Owner));
            if (bed != null)
            {
                float distance = bed.Entity.Location.Position.Distance(Entity.Location.Position);
                if (distance < Constants.Instance.EvilInterestDistance)
                {
                    decider.Register(distance, bed.Entity, OnEvilInterest);
                }
            }

            // The base hospital-room interest is only offered when there is damage to heal.
            if (Combat.DamageTaken > 0) base.OnDecideEvilInterestRoom(decider);
        }

        protected override void DoStartEvilInterest()
        {
            base.DoStartEvilInterest();
            if (!Combat.Alive) //might die when sacrified
            {
                // A sacrifice can kill the unit, so it is revived before the interest goes on.
                Combat.Revive();
            }
        }

        #endregion

        #region IBrainDescription Implementations

        public virtual ActivityInfo ActivityInfo
        {
            get
            {
                return new ActivityInfo
                {
                    ActivityDescription = Loca.activity_hospital,
                    ActivityType = ActivityTypeEn.Healing
                };
            }
        }

        #endregion
    }
}
