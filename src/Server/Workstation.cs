/*
 * Runs a production building. It spawns workplace entities at positions relative to itself, tracks
 * the units working there and which workplaces are busy, and turns production into currency.
 * AddProduction scales each amount and sends it either to an active research or to
 * ProducedCurrency. FinishProduction moves whole units of currency into readyToFetchCurrency,
 * either directly, through a timed event, or through SkillWorkstationProduce, and FetchCurrency
 * drains that store. Changes to working state start or stop skills and mark synched fields dirty
 * through Dirty_Workstation. Flow fields claimed in OnEndCreate are released in Dispose, together
 * with the workplace entities.
 */
using System;
using Seltalia.Shared;
using System.Linq;
using System.Collections.Generic;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(RWorkstationClient))]
    [EvilRequireComponent(typeof(Location))]
    [RequireHumanOrNeutralOwnerInScene]
    public class Workstation : IDisposable, IComponent, IWorkplaceProvider, IComponentCreationCallback, IValidatableObject
    {
        [Persist]
        protected EntityTemplate workplaceTemplate;

        /// <summary>
        /// Offsets relative to the workstation; RebuildWorkplaces creates one workplace entity for
        /// each entry.
        /// </summary>
        [Constant]
        [Persist]
        [RelativePosition]
        [AllowChildSceneView]
        [AllowSceneViewOnlyTemplate]
        protected PosHead[] workplaceLocations;

        /// <summary>
        /// Each configuration refers to a workplace through LocationIndex, and several
        /// configurations may share one index.
        /// </summary>
        [Constant]
        [Persist]
        private WorkplaceConfiguration[] workplaceConfigurations;

        [Persist]
        [RelativePosition(OnlyWhenNotPlaying = true)]
        [AllowSceneViewOnlyTemplate]
        public Pos ProductionOutput;

        [Persist]
        [OwnChild]
        [AllowNull]
        [EvilRequireComponent(typeof (Skill))]
        public EntityTemplate ProductionSkill;

        [Persist]
        [OwnChild]
        [AllowNull]
        [EvilRequireComponent(typeof(Skill))]
        public EntityTemplate AnyoneWorkingSkill;

        /// <summary>
        /// Built lazily by RebuildWorkplaces. Null means not built yet; an empty array means built
        /// but without workplaces.
        /// </summary>
        [Persist]
        [Hidden]
        protected Workplace[] workplaces;

        [Synch]
        [Persist]
        public int UiPriority;

        [Persist]
        [Synch]
        protected int maxWorkingUnits = 1;

        /// <summary>
        /// The units currently working here, kept free of duplicates by SetWorkingHere and bounded
        /// by maxWorkingUnits through CanWorkHere.
        /// </summary>
        [Synch]
        [Hidden]
        [Persist]
        private List<Entity> workingUnits = new List<Entity>();

        /// <summary>
        /// Bit i is set while workplace i is in use, as set by SetWorking. For example, busy
        /// workplaces 0 and 2 give 5.
        /// </summary>
        [Synch]
        [Persist]
        [Hidden]
        private int workspaceWorkingFlags;
        
        /// <summary>
        /// Animation ids of the workplace configurations in use; each id is added at most once.
        /// </summary>
        [Persist, Synch, Hidden]
        List<string> playAnimationIds = new List<string>();

        /// <summary>
        /// Not serialized, and filled again in OnEndCreate on every creation so that Dispose can
        /// release each claim.
        /// </summary>
        [NonSerialized]
        private List<FlowField> claimedFields = new List<FlowField>();

        [Hidden]
        [Persist]
        [Synch]
        private float lastOutputCreated;

        /// <summary>
        /// Multiplies every amount passed to AddProduction.
        /// </summary>
        [Constant]
        [Persist]
        public float productionFactor = 1.0f;


        public Entity Entity { get; private set; }



        /// <summary>
        /// Returns the live list itself, so callers see later changes and must not modify it.
        /// </summary>
        public IList<Entity> GetWorkingUnits()
        {
            return workingUnits;
        }

        [Persist]
        public bool HasCurrencyPile = true;

        [Persist]
        [Hidden]
        [RelativePosition(OnlyWhenNotPlaying = true)]
        [AllowSceneViewOnlyTemplate]
        [HiddenUnless("HasCurrencyPile","True")]
        public Pos CurrencyPilePosition;

        [Synch]
        [Persist]
        [Hidden]
        [Description("Amount of currency produced but not moved to the room yet.")]
        private float producedCurrency;

        [Persist]
        [Hidden]
        private float readyToFetchCurrency;
        /// <summary>
        /// The setter routes through ServerUtils.Set with this component rather than assigning the
        /// field directly.
        /// </summary>
        public float ProducedCurrency
        {
            get { return producedCurrency; }
            private set { ServerUtils.Set(this, 36224, ref producedCurrency, value); }
        }

        [Synch]
        public bool HasReadyToFetchCurrency
        {
            // Reports false while a valid research is running, even when currency is waiting, so
            // fetching is paused during research.
            get
            {
                var research = Entity.Cmp<ResearchStation>();
                if (research != null && research.CurrentlyResearching.IsValid())
                {
                    return false;
                }
                return readyToFetchCurrency > 0;
            }
        }

        /// <summary>
        /// Adds the scaled amount to research points while research runs, and otherwise to
        /// ProducedCurrency. Completion happens only once the total is strictly above 1. With a
        /// factor of 1.0, two calls of 0.6 give 1.2: the second call starts the production skill if
        /// it is not already running and schedules FinishProduction for 4.0 later, or, without a
        /// ProductionSkill, finishes at once.
        /// </summary>
        public virtual void AddProduction(float amount)
        {
            amount *= productionFactor;

            var researcher = Entity.Cmp<ResearchStation>();
            if (researcher != null && researcher.CurrentlyResearching.IsValid())
            {
                researcher.AddPoints(amount);
            }
            else
            {
                ProducedCurrency += amount;

                if (ProducedCurrency > 1)
                {
                    if (ProductionSkill != null)
                    {
                        var skill = Entity.Child<Skill>(ProductionSkill);
                        if (skill != null)
                        {
                            if (!skill.Running)
                                skill.StartSkill(Skill.SkillData.FromMyself());
                        }
                        AI.Updater.AddTimedEvent(FinishProduction, 4.0f);
                    }
                    else
                        FinishProduction();
                }
            }
        }
        
        /// <summary>
        /// Removes any pending timed call first, so a completion from the skill's effect is not
        /// followed by a second completion from the timer. With ProducedCurrency at 1.2, 1 moves to
        /// readyToFetchCurrency and 0.2 stays. The dirty notification is sent only when the visible
        /// flag actually flips.
        /// </summary>
        public void FinishProduction() {
            AI.Updater.RemoveEvent(FinishProduction);
            var produced = MathEx.Floor(ProducedCurrency);
            bool hadReadyToFetchCurrency = HasReadyToFetchCurrency;
            readyToFetchCurrency += produced;
            if (hadReadyToFetchCurrency != HasReadyToFetchCurrency)
                Dirty_Workstation.HasReadyToFetchCurrency((IComponent) this, newValue: !hadReadyToFetchCurrency);
            ProducedCurrency -= produced;
        }

        /// <summary>
        /// Takes up to max from the fetchable store. With 3 ready and max 5, it returns 3 and
        /// leaves 0, and once the store is empty the production skill is stopped.
        /// </summary>
        public float FetchCurrency(float max)
        {
            float taken = Math.Min(max, readyToFetchCurrency);
            bool hadReadyToFetchCurrency = HasReadyToFetchCurrency;
            readyToFetchCurrency -= taken;
            if (hadReadyToFetchCurrency != HasReadyToFetchCurrency)
                Dirty_Workstation.HasReadyToFetchCurrency((IComponent) this, newValue: !hadReadyToFetchCurrency);

            if (readyToFetchCurrency <= 0 && ProductionSkill != null)
            {
                Entity.Child<Skill>(ProductionSkill).StopSkill();
            }
            return taken;
        }

        public delegate void OnWorkingUnitFn(Entity unit);

        /// <summary>
        /// Each access builds a new registrar bound to this component and the event name.
        /// </summary>
        public EventRegistrar<OnWorkingUnitFn, Entity> OnWorkingUnitStart
        {
            get { return new EventRegistrar<OnWorkingUnitFn, Entity>(this, "OnWorkingUnitStart"); }
        }

        public EventRegistrar<OnWorkingUnitFn, Entity> OnWorkingUnitEnd
        {
            get { return new EventRegistrar<OnWorkingUnitFn, Entity>(this, "OnWorkingUnitEnd"); }
        }

        /// <summary>
        /// Runs for both new and loaded components. Workplaces are built, stored positions are
        /// converted to world space, and the owner handler is registered only on new creation,
        /// because the persisted positions already hold world values afterwards. Flow fields are
        /// claimed on every creation, for each workplace position and for ProductionOutput.
        /// </summary>
        public virtual void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {               

                RebuildWorkplaces();
                var pos = Entity.Location.location;
                // Composing the entity's location with the relative offset gives the world
                // position.
                CurrencyPilePosition = pos * CurrencyPilePosition;
                ProductionOutput = pos * ProductionOutput;
                Entity.OnOwnerChanged.Register0(OnOwnerChanged);
            }

            if (workplaces != null)
            {
                foreach (var workplace in workplaces)
                {
                    claimedFields.Add(FlowFieldManager.Instance.Claim(workplace.Entity.Location.Position, Entity.Region.CostFieldUnitsInHomeRegion, Entity, FlowFieldManager.Priority.JustInCase));
                }
            }
            claimedFields.Add(FlowFieldManager.Instance.Claim(ProductionOutput, Entity.Region.CostFieldUnitsInHomeRegion, Entity, FlowFieldManager.Priority.JustInCase));
        }

        /// <summary>
        /// Passes the new owner on to every workplace entity, then asks the room collection on this
        /// tile, if there is one, to scan its workstations again.
        /// </summary>
        private void OnOwnerChanged()
        {
            if (workplaces != null)
            {
                foreach (var workplace in workplaces)
                {
                    workplace.Entity.Owner = Entity.Owner;
                }
            }
            var roomCollection = Room.Get<RoomCollection>(Entity.Location.Tile);
            if (roomCollection != null)
                roomCollection.ScanWorkstations();
        }

        /// <summary>
        /// Returns immediately once workplaces exist, including the empty array, so repeated calls
        /// are cheap. Each entity is given its component and position between BeginCreate and
        /// EndCreate.
        /// </summary>
        public virtual void RebuildWorkplaces()
        {
            if (workplaces != null) return;
            if (workplaceConfigurations != null && workplaceTemplate != null)
            {
                workplaces = new Workplace[workplaceLocations.Length];
                for (int i = 0; i < workplaceLocations.Length; ++i)
                {
                    Entity workspaceEntity = Entity.BeginCreate(workplaceTemplate);
                    workspaceEntity.Location.location = Entity.Location.location*workplaceLocations[i];
                    workplaces[i] = workspaceEntity.Cmp<Workplace>();
                    World.EndCreate(workspaceEntity);
                }
            }
            else // empty workstation
            {
                workplaces = new Workplace[0];
            }
        }

        /// <summary>
        /// Accessing this builds the workplaces on first use.
        /// </summary>
        public IEnumerable<Workplace> Workplaces
        {
            get
            {
                RebuildWorkplaces();
                return workplaces;
            }
        }

        /// <summary>
        /// Returns every configuration whose workplace exists and is either empty or held by
        /// treatAsFree, so a unit can count its own place as free. Configurations with an
        /// out-of-range index are skipped.
        /// </summary>
        public List<WorkplaceConfiguration> GetAllFreeWorkplaceConfigurations(Entity treatAsFree)
        {
            RebuildWorkplaces();

            List<WorkplaceConfiguration> freeConfigurations = new List<WorkplaceConfiguration>();
            if ((workplaces == null) || (workplaces.Length == 0)) return freeConfigurations;

            foreach (WorkplaceConfiguration configuration in workplaceConfigurations)
            {
                if (configuration.LocationIndex >= workplaces.Length) continue;
                Workplace workplace = workplaces[configuration.LocationIndex];
                if ((workplace.CurrentUnit != null) && 
                    (workplace.CurrentUnit != treatAsFree)) continue;

                freeConfigurations.Add(configuration);
            }
            return freeConfigurations;
        }

        /// <summary>
        /// Returns null for an index at or beyond the number of workplaces.
        /// </summary>
        public Workplace GetWorkplace(WorkplaceConfiguration c)
        {
            RebuildWorkplaces();
            return c.LocationIndex < workplaces.Length ? workplaces[c.LocationIndex] : null;
        }

        /// <summary>
        /// With maxWorkingUnits at 1 and unit A working, A gets true because it is already counted,
        /// while B gets false because 1 &lt; 1 fails. An empty list accepts anyone.
        /// </summary>
        public virtual bool CanWorkHere(Entity entity)
        {
            if (workingUnits.Contains(entity) && workingUnits.Count <= maxWorkingUnits) return true;
            return workingUnits.Count < maxWorkingUnits;
        }

        public void SetWorkingHere(Entity entity, bool state)
        {
            this.Assert(entity.IsValid(), "An invalid entity {0} is trying to work here at {1}", entity, Entity);
            this.Assert(workingUnits.All(Utils.IsValid), "Workstation {0} has some (now) invalid entities. Content: {1}",
                Entity, String.Join(", ", (from w in workingUnits select (w == null ? "null" : w.ToString())).ToArray()));

            // Captured before the change, so the AnyoneWorkingSkill starts only on the change from
            // 0 units to at least 1, and stops only on the change back to 0.
            var wasWorking = workingUnits.Count > 0;

            if (state)
                workingUnits.AddUniqueRef(entity);
            else
                workingUnits.Remove(entity);


            if (AnyoneWorkingSkill != null)
            {
                var skill = Entity.Child<Skill>(AnyoneWorkingSkill);
                if (skill != null)
                {
                    if (!wasWorking && workingUnits.Count > 0)
                    {
                        skill.StartSkill(Skill.SkillData.FromMyself());
                    } 
                    else if (wasWorking && workingUnits.Count == 0)
                    {
                        skill.StopSkill();
                    }
                }
            }

            // The list is marked dirty after every call, even when adding or removing changed
            // nothing.
            Dirty_Workstation.WorkingUnits((IComponent) this, newValue: workingUnits);

        }

        /// <summary>
        /// Updates the busy bit and the animation id for the workplace's index and marks both
        /// dirty. It also starts the configuration's working skill, targeted at the worker, or
        /// stops it, but only when the skill's running state differs from the requested one. A
        /// workplace not in the array fails instead.
        /// </summary>
        public void SetWorking(Workplace workplace, bool state, WorkplaceConfiguration config, Entity whoIsWorking)
        {
            int workplaceIndex = Array.IndexOf(workplaces, workplace);
            if (workplaceIndex != -1)
            {
                if (state)
                {
                    playAnimationIds.AddUnique(config.AnimationId);
                    workspaceWorkingFlags |= 1 << workplaceIndex;
                }
                else
                {
                    playAnimationIds.Remove(config.AnimationId);
                    workspaceWorkingFlags &= ~(1 << workplaceIndex);
                }
                Dirty_Workstation.WorkspaceWorkingFlags((IComponent) this, newValue: workspaceWorkingFlags);
                Dirty_Workstation.PlayAnimationIds((IComponent) this, newValue: playAnimationIds);

                if (config.WorkingSkillTemplate != null)
                {
                    var skill = Entity.Child<Skill>(config.WorkingSkillTemplate);
                    if (skill != null)
                    {
                        if (state && !skill.Running)
                            skill.StartSkill(Skill.SkillData.FromTarget(whoIsWorking));
                        else if (!state && skill.Running)
                            skill.StopSkill();
                    }
                }
            }
            else
            {
                this.Fail("Could not find workplace {0} in workstation list {1}", workplace, this);
            }
        }

        /// <summary>
        /// One way of using a workplace: which location it uses, its animation id, and a skill to
        /// run while working.
        /// </summary>
        public struct WorkplaceConfiguration
        {
            [Persist]
            public int LocationIndex;
            
            [Persist]
            public string AnimationId;
            
            [Persist]
            public int Probability;

            [Persist]
            public float Time;

            [Persist]
            [OwnChild]
            [EvilRequireComponent(typeof (Skill))]
            public EntityTemplate WorkingSkillTemplate;

            public override string ToString()
            {
                return AnimationId;
            }
        }

        public override string ToString()
        {
            return "Workstation " + (Entity != null ? Entity.ToString() : "<null>");
        }

        /// <summary>
        /// Releases each claimed flow field on behalf of this entity, destroys the workplace
        /// entities from last to first, and resets workplaces to null, the unbuilt state.
        /// </summary>
        public virtual void Dispose()
        {
            if (claimedFields != null)
            {
                foreach (var claimedField in claimedFields)
                {
                    FlowFieldManager.Instance.Release(claimedField, Entity);
                }
            }
            claimedFields.Clear();

            if (workplaces != null)
            {
                for (int i = workplaces.Length - 1; i >= 0; i--)
                    World.Destroy(workplaces[i]);
            }
            workplaces = null;
        }

        /// <summary>
        /// Unlike HasReadyToFetchCurrency, this only requires CurrentlyResearching to be non-null
        /// and does not check that it is valid.
        /// </summary>
        public bool IsResearching
        {
            get
            {
                var researchStation = Entity.Cmp<ResearchStation>();
                if (researchStation != null && researchStation.CurrentlyResearching != null) return true;
                return false;
            }
        }
    }
}
