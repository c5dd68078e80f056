/*
 * Sends a bored monster to the nearest free ArenaRelaxGimmick it can reach and lowers its boredom
 * while the walk brain plays the working animation there. EffectivePriority recomputes
 * bestRelaxGimmick, and OnPush adopts that as relaxGimmick, so the activity stops as soon as the
 * gimmick is no longer the best valid one or the monster no longer wants to relax. The monster is
 * registered at the gimmick's workstation only once working begins, and it is deregistered in
 * OnPop.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [Hidden]
    [AutoAddComponent(typeof (ProductionWalkBetweenWorkplaces))]
    [Description("Monster goes to staff room to do sit-ups and other.. err.. 'relaxing' things.")]
    public class MonsterStaffRoom : RelaxActivity, IActivityPerformAll, IBrainDescription
    {
        [Hidden, Persist]
        private ArenaRelaxGimmick bestRelaxGimmick;
        [Persist, Hidden] private ArenaRelaxGimmick relaxGimmick;

        /// <summary>
        /// Buff-modifiable multiplier on the boredom decrease; it defaults to 1.
        /// </summary>
        [Persist, Buffable, Multiplicative] private float boredomSpeedupFactor = 1f;

        public override float BasePriority
        {
            get { return Constants.Instance.PriorityStaffRoom; }
        }

        public override float EffectivePriority
        {
            get
            {
                if (DoesntWantToRelax() || NoRelaxGimmick())
                {
                    return 0f;
                }
                return base.EffectivePriority;
            }
        }

        private bool NoRelaxGimmick()
        {
            // Records whether the entity was already registered at the gimmick that was the best
            // one, before the search below replaces bestRelaxGimmick.
            bool hadValidRelaxGimmick = relaxGimmick.IsValid() && relaxGimmick == bestRelaxGimmick && relaxGimmick.Entity.Has<Workstation>() && relaxGimmick.Entity.Cmp<Workstation>().GetWorkingUnits().Contains(Entity);
            // Side effect relied on by OnPush: bestRelaxGimmick becomes the nearest owned gimmick
            // that is valid, reachable and has space.
            bestRelaxGimmick = FindNearest(World.CmpList<ArenaRelaxGimmick>(Entity.Owner).Where(RelaxGimmickValid));
            if (hadValidRelaxGimmick && bestRelaxGimmick != relaxGimmick) {
                Warn("Now would have been the time we would have triggered the bug in DGS2-6912 and DGS2-5269. Luckily, this is fixed. Please remove this warning.");
            }
            return bestRelaxGimmick == null;
        }

        public override void OnPush()
        {
            base.OnPush();
            relaxGimmick = bestRelaxGimmick;

            Thought.When(DoesntWantToRelax).Stop();
            Thought.Unless(RelaxGimmickValidAndBest).Stop();
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            var animBrain = Entity.Cmp<ProductionWalkBetweenWorkplaces>();
            // Boredom decreases only while the animation plays, and the station slot is claimed
            // when working starts.
            animBrain.DoWhilePlaying(DecreaseBoredom);
            animBrain.OnStartWorking.Register(OnStartWorking);
            yield return Wait(animBrain, relaxGimmick.Entity.Cmp<Workstation>());
        }

        public override void OnPop()
        {
            base.OnPop();
            if (relaxGimmick.IsValid())
            {
                Workstation station = relaxGimmick.Entity.Cmp<Workstation>();
                if (station != null)
                {
                    station.SetWorkingHere(Entity, false);
                }
            }

            // Unregisters the one-shot handler as well, in case the activity popped before working
            // began.
            Entity.Cmp<ProductionWalkBetweenWorkplaces>().OnStartWorking.Unregister(OnStartWorking);
            relaxGimmick = null;
        }

        private void OnStartWorking()
        {
            // Unregisters itself so the registration runs once for each PerformAll.
            Entity.Cmp<ProductionWalkBetweenWorkplaces>().OnStartWorking.Unregister(OnStartWorking);
            if (relaxGimmick.IsValid())
            {
                Workstation station = relaxGimmick.Entity.Cmp<Workstation>();
                if (station != null)
                {
                    station.SetWorkingHere(Entity, true);
                }
            }
        }

        private bool RelaxGimmickValidAndBest()
        {
            return relaxGimmick == bestRelaxGimmick && RelaxGimmickValid(relaxGimmick);
        }

        private bool RelaxGimmickValid(ArenaRelaxGimmick relaxGimmick)
        {
            return relaxGimmick.IsValid() && Entity.IsReachable(relaxGimmick.Entity.Location.Position) && relaxGimmick.HasSpace(Entity);
        }

        /// <summary>
        /// The per-second rate is the per-minute constant divided by 60, multiplied by the room
        /// efficiency, arena speedup, buff factor and station productionFactor, and divided by the
        /// player's ArenaBoredomSpeedFactor. For example, 30 per minute gives 0.5, efficiency 1.2
        /// raises it to 0.6, and a player factor of 2 brings it to 0.3.
        /// </summary>
        private BrainInstruction DecreaseBoredom()
        {
            float valuePerSecond = Constants.Instance.DecreaseBoredomStaffRoomPerMinute / 60;
            Room room = Room.Get(relaxGimmick.Entity.Location.Tile);
            if (room != null)
            {
                valuePerSecond *= room.EfficiencyFactor;
            }
            Arena arena = room == null ? null : room.Entity.Cmp<Arena>();
            if (arena != null)
            {
                valuePerSecond *= arena.SpeedupFactor;
            }
            valuePerSecond *= boredomSpeedupFactor;
            valuePerSecond /= Entity.GetManager<PlayerStats>().ArenaBoredomSpeedFactor;
            Workstation workstation = relaxGimmick.Entity.Cmp<Workstation>();
            if (workstation != null)
            {
                valuePerSecond *= workstation.productionFactor;
            }

            Data.DecreaseBoredom(valuePerSecond, BoredomDecreaseUntil);

            return null;
        }

        /// <summary>
        /// Relaxing ends once boredom reaches BoredomDecreaseUntil or the cooling-down state ends.
        /// </summary>
        private bool DoesntWantToRelax()
        {
            return Data.Boredom <= BoredomDecreaseUntil || !Data.CoolingDownFromBoredom;
        }

        public override System.Type RoomTypeForEvilInterest
        {
            get { return typeof(Arena); }
        }

        protected override void OnDecideEvilInterestRoom(EvilHandPickup.DecideEvilInterest decider)
        {
            // No evil-interest registration is made once boredom is at or below zero.
            if (Data.Boredom <= 0)
            {
                return;
            }

            base.OnDecideEvilInterestRoom(decider);
        }

        public ActivityInfo ActivityInfo
        {
            get
            {
                Loca.Entry description;
                var faction = Entity.GetManager<PlayerStats>().CurrentFaction;
                switch (faction)
                {
                    case PlayerFaction.Horde:
                        description = Loca.activity_arena_relax;
                        break;
                    case PlayerFaction.Demon:
                        description = Loca.activity_produce_torture;
                        break;
                    // An unknown faction logs an error and falls back to the arena description.
                    default:
                        Error("Invalid faction for activity: '{0}'", faction);
                        description = Loca.activity_arena_relax;
                        break;
                }
                return new ActivityInfo
                {
                    ActivityDescription = description,
                    ActivityType = ActivityTypeEn.Relax_StaffRoom
                };
            }
        }
    }
}
