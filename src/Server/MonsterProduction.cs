/*
 * Drives a monster that works at production stations: it picks a target workstation, walks there,
 * claims it and feeds it production until a better station appears or the current one becomes
 * unusable. HasNoWorkplace refreshes bestWorkstation, and OnPush then starts active work either at
 * once or, if the monster is not yet inside the station's bounds, through a polling thought. Once
 * work starts, bestWorkstation becomes ActiveWorkstation, and that station keeps this entity
 * registered as working there until the activity pops or the slot is reassigned. When a station
 * the player has marked with evil interest is occupied, the Kick helpers evict another worker to
 * free a slot. Collected output is handed to a separate cleanup brain, and walking between
 * workplaces goes to another brain.
 */
using System;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Server;

namespace Seltalia.Server
{
    public abstract class MonsterProduction : MonsterProductionBase, IActivityPerform
    {
        /// <summary>
        /// Candidate station, recomputed on each HasNoWorkplace call; it becomes ActiveWorkstation
        /// only when StartActiveWorking runs.
        /// </summary>
        [Hidden, Persist]
        private Workstation bestWorkstation;
        [Hidden, Persist]
        private Workstation activeWorkstation;
        /// <summary>
        /// Polling thought set up by OnPush while the monster is still walking to bestWorkstation;
        /// StartActiveWorking disposes it once work begins.
        /// </summary>
        [Hidden, Persist]
        private Thought startActiveWorkingThought;
        /// <summary>
        /// Helper brains fetched or added in OnEndCreate; they are not serialized, so OnEndCreate
        /// must run before Perform or OnPush use them.
        /// </summary>
        [NonSerialized] private ProductionCleanProductionOutput cleanupBrain;
        [NonSerialized] private ProductionWalkBetweenWorkplaces produceBrain;

        /// <summary>
        /// The setter keeps the station's list of working units in step with this field: it
        /// deregisters the entity from the old station and registers it at the new one.
        /// </summary>
        private Workstation ActiveWorkstation
        {
            get { return activeWorkstation; }
            set
            {
                // Assigning the same station again returns early, so the entity is not
                // deregistered and then registered again.
                if (ReferenceEquals(activeWorkstation, value))
                {
                    return;
                }

                if (activeWorkstation.IsValid())
                {
                    activeWorkstation.SetWorkingHere(Entity, false);
                }

                activeWorkstation = value;

                if (activeWorkstation.IsValid())
                {
                    activeWorkstation.SetWorkingHere(Entity, true);
                }
            }
        }

        /// <summary>
        /// Besides answering the question, this refreshes bestWorkstation, and OnPush depends on
        /// that value.
        /// </summary>
        protected override bool HasNoWorkplace()
        {
            FindBestWorkstation();
            return !bestWorkstation.IsValid();
        }

        private void FindBestWorkstation()
        {
            // A station the player marked with evil interest wins over any room search, provided
            // it sits in a production room that currently allows work, and a worker is evicted to
            // make room for this monster.
            if (IsValidEvilInterestWorkstation())
            {
                bestWorkstation = EntityOfEvilInterest.Cmp<Workstation>();
                KickWorkerIfNonFree(bestWorkstation);
                return;
            }

            // Otherwise the nearest owned room of the evil-interest room type that is a
            // ProductionRoom with at least one usable workplace is searched. If no such room
            // exists, or it has no RoomCollection, the candidate is cleared.
            var productionRoom = FindNearestRoom(World.CmpList(RoomTypeForEvilInterest, Entity.Owner).OfType<ProductionRoom>()
                .Where(CanWorkInRoom));
            var roomCollection = productionRoom == null ? null : productionRoom.Entity.Cmp<RoomCollection>();
            if (roomCollection != null)
            {
                bestWorkstation = FindBestWorkstation(roomCollection);
            }
            else
            {
                bestWorkstation = null;
            }
        }

        private bool IsValidEvilInterestWorkstation()
        {
            if (!EntityOfEvilInterest.IsValid())
            {
                return false;
            }
            var productionRoom = Room.Get<ProductionRoom>(EntityOfEvilInterest.Location.Tile);
            if (productionRoom == null || !productionRoom.CanWorkHere())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The first loop looks for a workplace that is empty or already held by this entity. If
        /// one exists, no workplace needs to be vacated, but if the station still refuses this
        /// entity, an active worker is removed from it instead.
        /// </summary>
        private void KickWorkerIfNonFree(Workstation station)
        {
            foreach (Workplace workplace in station.Workplaces)
            {
                if (workplace.CurrentUnit != null && workplace.CurrentUnit != Entity)
                {
                    continue;
                }

                if (!station.CanWorkHere(Entity))
                {
                    KickActiveWorkerFromStation(station);
                }

                return;
            }

            // Every workplace is held by another unit when control reaches here, so CurrentUnit is
            // not null. The first unit that is not a MonsterProduction with evil interest is
            // kicked, so other player-directed workers are spared.
            foreach (Workplace workplace in station.Workplaces)
            {
                MonsterProduction monsterProduction = workplace.CurrentUnit.Cmp<MonsterProduction>();
                if (monsterProduction == null || !monsterProduction.HasEvilInterest)
                {
                    Kick(workplace);
                    return;
                }
            }

            // If every occupant has evil interest too, the first workplace is kicked anyway.
            Workplace fallback = station.Workplaces.FirstOrDefault();
            if (fallback != null)
            {
                Kick(fallback);
            }
        }

        /// <summary>
        /// Three passes, from gentlest to bluntest. First it kicks a worker that is not under evil
        /// interest and currently stands at a workplace. Next it kicks any worker without evil
        /// interest. Last, it kicks the first working unit. Each pass stops after a single kick.
        /// </summary>
        private void KickActiveWorkerFromStation(Workstation station)
        {
            foreach (Entity worker in station.GetWorkingUnits())
            {
                MonsterProduction monsterProduction = worker.Cmp<MonsterProduction>();
                ProductionWalkBetweenWorkplaces produceBrain = worker.Cmp<ProductionWalkBetweenWorkplaces>();

                if (produceBrain != null && monsterProduction != null &&
                    (monsterProduction.HasEvilInterest || produceBrain.CurrentWorkplace == null))
                {
                    continue;
                }

                KickFromStation(station, worker);
                return;
            }

            foreach (Entity worker in station.GetWorkingUnits())
            {
                MonsterProduction monsterProduction = worker.Cmp<MonsterProduction>();
                if (monsterProduction != null && monsterProduction.HasEvilInterest)
                {
                    continue;
                }

                KickFromStation(station, worker);
                return;
            }

            Entity fallback = station.GetWorkingUnits().FirstOrDefault();
            if (fallback != null)
            {
                KickFromStation(station, fallback);
            }
        }

        /// <summary>
        /// Fully detaches a worker: it removes the worker from the station's list, frees the
        /// workplace the worker's walk brain holds, ends the worker's evil interest and asks its
        /// think brain to choose another activity.
        /// </summary>
        private void KickFromStation(Workstation station, Entity w)
        {
            station.SetWorkingHere(w, false);
            ProductionWalkBetweenWorkplaces produceBrain = w.Cmp<ProductionWalkBetweenWorkplaces>();
            if (produceBrain != null)
            {
                // The workplace is cleared only if it still names this worker, so a slot another
                // unit has taken is left alone.
                if (produceBrain.CurrentWorkplace != null && produceBrain.CurrentWorkplace.CurrentUnit == w)
                {
                    produceBrain.CurrentWorkplace.CurrentUnit = null;
                }
            }

            MonsterProduction ai = w.Cmp<MonsterProduction>();
            if (ai != null)
            {
                ai.StopEvilInterest();
            }

            ThinkBrainBase thinkBrain = w.Cmp<ThinkBrainBase>();
            if (thinkBrain != null)
            {
                thinkBrain.CheckHasBetterActivity();
            }
        }

        /// <summary>
        /// Ends the occupant's evil interest and empties the workplace before the think brain
        /// re-plans, so the replanning does not see the old slot as held; the occupant is then
        /// removed from the owning station's list.
        /// </summary>
        private static void Kick(Workplace workplace)
        {
            if (workplace == null || workplace.CurrentUnit == null)
            {
                return;
            }

            Entity previousUnit = workplace.CurrentUnit;
            MonsterProduction monsterProduction = previousUnit.Cmp<MonsterProduction>();
            if (monsterProduction != null)
            {
                monsterProduction.StopEvilInterest();
            }

            workplace.CurrentUnit = null;

            ThinkBrainBase thinkBrain = previousUnit.Cmp<ThinkBrainBase>();
            if (thinkBrain != null)
            {
                thinkBrain.CheckHasBetterActivity();
            }

            Workstation station = workplace.Workstation;
            if (station != null)
            {
                station.SetWorkingHere(previousUnit, false);
            }
        }

        /// <summary>
        /// A room qualifies only if it allows work, has a RoomCollection, and has at least one
        /// workplace that CanBeUsedAsWorkplace accepts.
        /// </summary>
        private bool CanWorkInRoom(ProductionRoom room)
        {
            if (!room.CanWorkHere())
            {
                return false;
            }

            RoomCollection roomCollection = room.Entity.Cmp<RoomCollection>();
            if (roomCollection == null)
            {
                return false;
            }

            foreach (Workstation station in roomCollection.ProductionWorkstations)
            {
                foreach (Workplace workplace in station.Workplaces)
                {
                    if (CanBeUsedAsWorkplace(workplace))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses a station inside one room. It prefers the current station, then the station
        /// whose research has made the most progress, then the nearest usable station.
        /// </summary>
        private Workstation FindBestWorkstation(RoomCollection room)
        {
            // While running, the monster stays at its active research station as long as the item
            // being researched costs gold or has no BuildCost, so it does not switch away from
            // paid research.
            if (ActiveWorkstation.IsValid() && Running)
            {
                ResearchStation activeResearchStation = ActiveWorkstation.Entity.Cmp<ResearchStation>();
                if (activeResearchStation != null && activeResearchStation.CurrentlyResearching != null)
                {
                    BuildCost buildCost = activeResearchStation.CurrentlyResearching.Entity.Cmp<BuildCost>();
                    if (buildCost == null || buildCost.Gold > 0)
                    {
                        return ActiveWorkstation;
                    }
                }
            }

            // Starting at float.MinValue means any usable station with an active research item
            // wins over having none; stations with no research item are skipped.
            float scoreOfFastestWorkstation = float.MinValue;
            Workstation fastestWorkstation = null;
            Workstation[] productionWorkstations = room.ProductionWorkstations.Where(w =>
                w.CanWorkHere(Entity) && w.Workplaces.Any(CanBeUsedAsWorkplace)).ToArray();
            foreach (Workstation productionWorkstation in productionWorkstations)
            {
                ResearchStation researchStation = productionWorkstation.Entity.Cmp<ResearchStation>();
                if (researchStation == null || researchStation.CurrentlyResearching == null)
                {
                    continue;
                }

                float currentItemProgress = researchStation.CurrentlyResearching.Current;
                BuildCost buildCost = researchStation.CurrentlyResearching.Entity.Cmp<BuildCost>();
                // Free items (Gold == 0) are pushed far below paid ones. For example, progress 500
                // on a free item scores 500/1000 - 10 = -9.5, which loses to a paid item at
                // progress 0.
                if (buildCost != null && buildCost.Gold == 0)
                {
                    currentItemProgress = currentItemProgress / 1000 - 10;
                }

                if (currentItemProgress > scoreOfFastestWorkstation)
                {
                    scoreOfFastestWorkstation = currentItemProgress;
                    fastestWorkstation = productionWorkstation;
                }
            }

            // If no station is researching anything, a running monster keeps its current station
            // instead of moving to the nearest one.
            if (ActiveWorkstation.IsValid() && Running && fastestWorkstation == null)
            {
                return ActiveWorkstation;
            }

            if (fastestWorkstation != null)
            {
                return fastestWorkstation;
            }

            return FindNearest(productionWorkstations);
        }

        /// <summary>
        /// A workplace is usable only if it is empty or held by this entity, has the same owner,
        /// belongs to a valid room, is reachable, and is not in a production room that forbids
        /// work.
        /// </summary>
        private bool CanBeUsedAsWorkplace(Workplace w)
        {
            if (w.CurrentUnit != null && w.CurrentUnit != Entity)
            {
                return false;
            }

            if (w.Entity.Owner != Owner)
            {
                return false;
            }

            if (!w.Room.IsValid())
            {
                return false;
            }

            if (!Entity.IsReachable(w.Entity.Location.Position))
            {
                return false;
            }

            ProductionRoom productionRoom = w.Room.Entity.Cmp<ProductionRoom>();
            if (productionRoom != null && !productionRoom.CanWorkHere())
            {
                return false;
            }

            return true;
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            cleanupBrain = Entity.CmpOrAdd<ProductionCleanProductionOutput>();
            produceBrain = Entity.CmpOrAdd<ProductionWalkBetweenWorkplaces>();
        }

        public override void OnPush()
        {
            base.OnPush();

            // With no candidate, neither the start thought nor the output-cleaning thought is
            // registered.
            if (!bestWorkstation.IsValid())
            {
                return;
            }

            if (IsInsideBestWorkstation())
            {
                StartActiveWorking();
            }
            else
            {
                // Rechecks every 0.4 s until the monster stands inside the station bounds, then
                // starts work.
                startActiveWorkingThought =
                    Thought.Every(0.4f).When(IsInsideBestWorkstation).Do(StartActiveWorking);
            }

            // Checked every second; it interrupts work to collect output only under the conditions
            // in OutputNeedsCleaning.
            Thought.Every(1.0f).When(OutputNeedsCleaning).Do(StartCleanProductionOutput);
        }

        /// <summary>
        /// This is true only when a station is active and the last search chose a different one;
        /// StartActiveWorking uses it to end the activity so that it can be re-planned.
        /// </summary>
        private bool FoundBetterWorkstation()
        {
            if (!ActiveWorkstation.IsValid())
            {
                return false;
            }

            return bestWorkstation != ActiveWorkstation;
        }

        /// <summary>
        /// Uses the footprint a GimmickDimensionRequirement reports, falling back to the single
        /// tile under the station.
        /// </summary>
        protected virtual EvilBounds GetWorkstationBounds(Workstation workstation)
        {
            GimmickDimensionRequirement dimContainer = workstation.Entity.Cmp<GimmickDimensionRequirement>();
            EvilBounds bounds = EvilBounds.Cleared;
            if (dimContainer != null)
            {
                bounds = dimContainer.GetBounds();
            }
            else
            {
                bounds.Encapsulate(workstation.Entity.Location.Tile.GetBounds());
            }
            return bounds;
        }

        public BrainInstruction Perform()
        {
            if (ProductionOutputFilled())
            {
                return StartCleanProductionOutput();
            }

            // Before active work starts, the walk brain is sent to the candidate station; after
            // that, it is sent to the claimed one.
            return Wait(produceBrain, !ActiveWorkstation.IsValid() ? bestWorkstation : ActiveWorkstation);
        }

        public override void OnPop()
        {
            base.OnPop();

            // Setting the property to null deregisters the entity from its station through the
            // setter.
            ActiveWorkstation = null;
            startActiveWorkingThought = null;
        }

        private bool ProductionOutputFilled()
        {
            if (!ActiveWorkstation.IsValid())
            {
                return false;
            }

            return ActiveWorkstation.HasReadyToFetchCurrency;
        }

        private BrainInstruction StartCleanProductionOutput()
        {
            return Wait(cleanupBrain, ActiveWorkstation);
        }

        /// <summary>
        /// Claims the station and registers two stop conditions: every 1.4 s, whether a better
        /// station was found, and every 0.4 s, whether the current one became unusable.
        /// </summary>
        private BrainInstruction StartActiveWorking()
        {
            ActiveWorking = true;
            ActiveWorkstation = bestWorkstation;
            Thought.Every(1.4f).When(FoundBetterWorkstation).Stop();
            Thought.Every(0.4f).Unless(CanWorkAtActiveWorkstation).Stop();
            Log("Start active working in {0}", ActiveWorkstation);

            // The polling thought is disposed here, because work can also start directly from
            // OnPush when that thought was never created.
            if (startActiveWorkingThought.IsValid())
            {
                startActiveWorkingThought.Dispose();
            }
            startActiveWorkingThought = null;

            return null;
        }

        /// <summary>
        /// Containment is tested against GetWorkstationBounds, so a subclass that overrides the
        /// bounds also changes when work starts.
        /// </summary>
        private bool IsInsideBestWorkstation()
        {
            if (!bestWorkstation.IsValid())
            {
                return false;
            }

            EvilBounds bounds = GetWorkstationBounds(bestWorkstation);
            return bounds.Contains(Entity.Location.Position);
        }

        /// <summary>
        /// Scales incoming production by the room's efficiency. For example, 2 units in a room with
        /// factor 1.5 add 3 to the station.
        /// </summary>
        protected override BrainInstruction DoHandleActiveWorking(float production)
        {
            if (!ActiveWorkstation.IsValid())
            {
                return null;
            }

            Room room = Room.Get(ActiveWorkstation.Entity.Location.Tile);
            if (room != null)
            {
                production *= room.EfficiencyFactor;
            }
            ActiveWorkstation.AddProduction(production);

            return null;
        }

        /// <summary>
        /// Cleaning interrupts only active work, only when the walk brain allows an interruption,
        /// and only when the active station has currency ready to fetch.
        /// </summary>
        private bool OutputNeedsCleaning()
        {
            if (!ActiveWorking)
            {
                return false;
            }

            if (!produceBrain.CanInterruptForOutputCleaning)
            {
                return false;
            }

            if (!ProductionOutputFilled())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each failure makes the 0.4 s thought registered in StartActiveWorking stop the activity.
        /// The two logged cases cover a destroyed station and a slot that another unit now lists in
        /// place of this entity.
        /// </summary>
        private bool CanWorkAtActiveWorkstation()
        {
            if (!ActiveWorkstation.IsValid())
            {
                Log("My workstation got destroyed");
                return false;
            }

            if (!ActiveWorkstation.GetWorkingUnits().Contains(Entity))
            {
                Log("Someone stole my workstation slot at {0}", ActiveWorkstation);
                return false;
            }

            if (!ActiveWorkstation.CanWorkHere(Entity))
            {
                return false;
            }

            ProductionRoom room = Room.Get<ProductionRoom>(ActiveWorkstation.Entity.Location.Tile);
            if (room != null && !room.CanWorkHere())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A monster picked up during active training gets its training option cleared when it
        /// gains evil interest.
        /// </summary>
        protected override void DoStartEvilInterest()
        {
            base.DoStartEvilInterest();

            MonsterTraining training = Entity.Cmp<MonsterTraining>();
            if (training != null && training.PickedUpWhileActiveTraining)
            {
                training.SetTrainingOption(null);
            }
        }
    }
}
