/*
 * Drives a monster that claims a motivation workstation and pushes nearby producing monsters to
 * work harder. The workplace is chosen in HasNoWorkplace and FindBestWorkstation. The base-class
 * priority check and the OnPush stop thought both call HasNoWorkplace, so the claimed station can
 * change while priority is being evaluated. PerformAll walks to the station and claims it through
 * its Motivator field. It then idles until a working unit is picked as victim and stays within
 * range of that victim for motivationTimePerVictim seconds while a buff sized by
 * EffectivePointsPerMinute is applied. OnPop undoes what PerformAll set up: the flags, the victim,
 * the buff and the station claim.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class MonsterMotivator : MonsterProductionBase, IActivityPerformAll, IBrainDescription
    {
        /// <summary>
        /// Station this monster works at. It is cleared on pop and whenever another motivator's
        /// entity holds it, and then chosen again by FindBestWorkstation.
        /// </summary>
        [Hidden]
        [Persist]
        WorkstationMotivatable workstation;
      
        /// <summary>
        /// Producer currently being motivated, or null while idling. FoundSomeoneToYellAt sets it
        /// and OnPop clears it.
        /// </summary>
        [Synch]
        [AllowNullAttribute]
        [Persist]
        Entity currentMotivationVictim;

        [Persist]
        [Synch]
        bool activeMotivating;

        /// <summary>
        /// Seconds spent on one victim. With 15, the motivation loop runs until AI.Time passes the
        /// start time plus 15.
        /// </summary>
        [Persist] float motivationTimePerVictim = 15f;

        /// <summary>
        /// Template for the buff put on the victim; it must carry a Buff component.
        /// </summary>
        [EvilRequireComponent(typeof(Buff))]
        [Persist]
        EntityTemplate motivationBuffTemplate;

        /// <summary>
        /// Buff instance created on the victim in PerformAll. OnPop destroys it if it is still
        /// valid, so it lasts only as long as this activity.
        /// </summary>
        [Hidden]
        [Persist]
        Buff motivationBuff;

        public WorkstationMotivatable Workstation => workstation;

        /// <summary>
        /// Production ticks from the base class produce nothing here; the motivator acts through
        /// the buff on the victim instead of through points per tick.
        /// </summary>
        protected override BrainInstruction DoHandleActiveWorking(float production)
        {
            return null;
        }

        Entity CurrentMotivationVictim
        {
            get { return currentMotivationVictim; }
            set { Set(ref currentMotivationVictim, value); }
        }

        bool ActiveMotivating
        {
            get { return activeMotivating; }
            set { Set(ref activeMotivating, value); }
        }

        /// <summary>
        /// Has the side effect of possibly replacing the workstation. A station whose Motivator
        /// belongs to another entity is dropped first. An invalid or dropped station is then
        /// replaced through FindBestWorkstation, and the method returns true only when nothing was
        /// found.
        /// </summary>
        protected override bool HasNoWorkplace()
        {
            if (workstation.IsValid() && workstation.Motivator != null && workstation.Motivator.Entity!=Entity)
            {
                workstation = null;
            }
            if (!workstation.IsValid())
            {
                workstation = FindBestWorkstation();
            }
            return !workstation.IsValid();
        }

        /// <summary>
        /// A hand-picked entity of evil interest that carries a motivation workstation wins
        /// outright. Any other motivator holding that station is told to stop its interest and its
        /// claim is released, so this monster takes the station over. Otherwise the nearest
        /// suitable owned station with working units is preferred, and after that the nearest
        /// suitable one without any.
        /// </summary>
        WorkstationMotivatable FindBestWorkstation()
        {
            WorkstationMotivatable res;
            if (EntityOfEvilInterest.IsValid())
            {
                res = EntityOfEvilInterest.Cmp<WorkstationMotivatable>();
                if (res!=null)
                {
                    if (res.Motivator != null && res.Motivator!=this )
                    {
                        res.Motivator.StopEvilInterest();
                        res.Motivator = null;
                    }
                    return EntityOfEvilInterest.Cmp<WorkstationMotivatable>();    
                }
            }
            res = this.FindNearest(World.CmpList<WorkstationMotivatable>(Entity.Owner).Where(r => r.WorkingUnits.Any() && IsSuitableMotivationStation(r)));
            if (res != null)
            {
                return res;
            }

            res = this.FindNearest(World.CmpList<WorkstationMotivatable>(Entity.Owner).Where(r => !r.WorkingUnits.Any() && IsSuitableMotivationStation(r) ));
            if (res!=null)
            {
                return res;
            }
            return null;
        }

        public override void OnPush()
        {
            base.OnPush();

            // Leaves the activity as soon as the station stops being valid, for example while
            // walking there or idling.
            Thought.When(CurrentWorkstationGotInvalid).Abort();
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            if (HasNoWorkplace())
            {
                yield break;
            }

            if (!NearMyWorkstation())
            {
                // The Mover thought ends the walk once the monster is within 10 units instead of
                // letting it reach the exact point.
                Mover.Thought.Every(0.33f).When(NearMyWorkstation).Stop();
                yield return Move(workstation.Entity.Location.Position, 10);
            }
            // Another motivator already holds the station, so this monster gives up rather than
            // share it.
            if (workstation.Motivator!=null && workstation.Motivator!=this )
            {
                yield break;
            }
            workstation.Motivator = this;
            // While the idle loop runs, a thought polls every 0.55 s and brainwashes as soon as a
            // victim is picked, which can cut a wait or walk short.
            using (Thought.Every(0.55f).When(FoundSomeoneToYellAt).DoBrainWash())
            {
                while (true)
                {
                    if (FoundSomeoneToYellAt())
                    {
                        break;
                    }
                    // Idles either by waiting 4 to 10 seconds or by wandering to a random free
                    // spot in the station's room; with no room it just waits 5 seconds.
                    if (RandomUtil.NextBool())
                    {
                        yield return Wait(RandomUtil.NextFloat(4, 10));
                    }
                    else
                    {
                        var room = Room.Get(workstation.Entity.Location.Tile);
                        if (room != null)
                        {
                            yield return MoveIfPossible(room.Entity.Area.GetRandomFreeSpot(), 0);
                        }
                        else
                        {
                            yield return Wait(5);
                        }
                    }
                    // If a different station now ranks best, the activity ends here instead of
                    // staying at the current one.
                    var betterStation = FindBestWorkstation();
                    if (betterStation!=workstation)
                    {
                        yield break;
                    }
                }
            }

            // Closes in only when farther than 3 units and stops at 2.5, which leaves a margin
            // below the 3-unit check.
            Pos p = CurrentMotivationVictim.Location.Position;

            if (!p.InRange(Entity.Location.Position, 3))
            {
                yield return Move(CurrentMotivationVictim.Location.Position, 2.5f);
            }

            // The motivation phase ends after motivationTimePerVictim seconds, or earlier when the
            // victim stops producing (checked every 0.31 s). Each second, HandleActiveMotivating
            // adds boredom.
            float motivateUntil = AI.Time + motivationTimePerVictim;
            Thought.Every(0.31f).When(CurrentVictimIsNotWorking).Stop();
            Thought.Every(1).Do(HandleActiveMotivating).Quiet();
            // Buff strength is this monster's EffectivePointsPerMinute, which is 80 with default
            // values and no perk bonus.
            motivationBuff = Buff.Create(CurrentMotivationVictim, motivationBuffTemplate, EffectivePointsPerMinute);
            ActiveWorking = true;
            ActiveMotivating = true;

            while (motivateUntil > AI.Time)
            {
                if (!CurrentMotivationVictim.IsValid())
                {
                    // something went wrong
                    yield break;
                }

                // Follows the victim if it left the 3-unit range, then checks again after 0.7 s.
                if (!CurrentMotivationVictim.Location.Position.InRange(Entity.Location.Position, 3))
                {
                    yield return Move(CurrentMotivationVictim.Location.Position, 2.5f);
                }

                yield return Wait(0.7f);
            }
        }

        /// <summary>
        /// The station is released only if this monster still holds the claim, so another
        /// motivator's claim is left alone. base.OnPop also clears ActiveWorking.
        /// </summary>
        public override void OnPop()
        {
            ActiveWorking = false;
            ActiveMotivating = false;
            CurrentMotivationVictim = null;

            if (motivationBuff.IsValid())
            {
                World.Destroy(motivationBuff);
            }
            motivationBuff = null;

            if (workstation.IsValid() && workstation.Motivator==this)
            {
                workstation.Motivator = null;
            }
            base.OnPop();
            workstation = null;
        }


        /// <summary>
        /// Adds EffectiveBoredomPerMinute / 60 per one-second tick, so 60 per minute gives 1 per
        /// call.
        /// </summary>
        BrainInstruction HandleActiveMotivating()
        {
            Data.IncreaseBoredom(EffectiveBoredomPerMinute / 60);
            return null;
        }


        /// <summary>
        /// An invalid station counts as reached so that the arrival stop fires; the abort thought
        /// from OnPush then ends the activity.
        /// </summary>
        bool NearMyWorkstation()
        {
            if (CurrentWorkstationGotInvalid())
            {
                return true;
            }
            Pos p = Entity.Location.Position;
            return p.InRange(workstation.Entity.Location.Position, 10);
        }

        /// <summary>
        /// A station is usable when it is unclaimed or claimed by this monster, and when
        /// Room.Get&lt;ProductionRoom&gt; finds no room at its tile or that room's CanWorkHere is
        /// true.
        /// </summary>
        bool IsSuitableMotivationStation(WorkstationMotivatable w)
        {
            if (w.Motivator!=null && w.Motivator!=this)
            {
                return false;
            }            
            var room = Room.Get<ProductionRoom>(w.Entity.Location.Tile);
            return room == null || room.CanWorkHere();
        }

        /// <summary>
        /// True when the victim is gone, has no MonsterProduction component, or that component is
        /// not Running. Any of these ends the motivation phase.
        /// </summary>
        bool CurrentVictimIsNotWorking()
        {
            if (!CurrentMotivationVictim.IsValid())
            {
                return true;
            }
            MonsterProduction m = CurrentMotivationVictim.Cmp<MonsterProduction>();
            if (m==null)
            {
                return true;
            }
            if (!m.Running)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps an existing valid victim. Otherwise it picks among the station's working units,
        /// preferring the entity of evil interest when it is one of them and choosing at random
        /// when it is not. Setting CurrentMotivationVictim here is what PerformAll relies on after
        /// the idle loop.
        /// </summary>
        bool FoundSomeoneToYellAt()
        {
            if (currentMotivationVictim.IsValid())
            {
                return true;
            }
            Entity[] workingUnits = this.workstation.WorkingUnits.ToArray();
            if (workingUnits.Length > 0)
            {
                Entity victim = EntityOfEvilInterest == null || !workingUnits.Contains(EntityOfEvilInterest) ?
                        RandomUtil.RandomItem(workingUnits) : EntityOfEvilInterest;   

                CurrentMotivationVictim = victim;
                return true;
            }
            return false;
        }

        bool CurrentWorkstationGotInvalid()
        {
            return !workstation.IsValid();
        }



        /// <summary>
        /// Offers two interest targets. The first is the nearest running producer, weighted by its
        /// distance and only if closer than EvilInterestDistance. The second is the nearest
        /// suitable station within three times that distance, registered with the fixed value 1e6f
        /// instead of a distance.
        /// </summary>
        protected override void OnDecideEvilInterestRoom(EvilHandPickup.DecideEvilInterest decider)
        {
            MonsterProduction motivateVictim = this.FindNearest(World.CmpList<MonsterProduction>(Entity.Owner).Where(m => m.Running));
            if (motivateVictim!=null)
            {
                Pos myPos = Entity.Location.Position;
                float distance = myPos.Distance(motivateVictim.Entity.Location.Position);
                if (distance < Constants.Instance.EvilInterestDistance)
                {
                    decider.Register(distance, motivateVictim.Entity, OnEvilInterest);
                }
            }
            WorkstationMotivatable station = this.FindNearest(World.CmpList<WorkstationMotivatable>(Entity.Owner).Where
                (w=> IsSuitableMotivationStation(w)) );
            if (station != null)
            {
                if (station.Entity.Location.Position.InRange(Entity.Location.Position, Constants.Instance.EvilInterestDistance * 3.0f))
                {
                    decider.Register(1e6f, station.Entity, OnEvilInterest);
                }
            }
        }

        public override System.Type RoomTypeForEvilInterest
        {
            get { return typeof (ProductionRoom); }
        }

        public ActivityInfo ActivityInfo => new ActivityInfo {ActivityDescription = Loca.activity_produce_motivate,
            ActivityType = ActivityTypeEn.Motivate};
    }
}
