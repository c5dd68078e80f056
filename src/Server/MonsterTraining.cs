/*
 * Runs a monster's training at an instructor (a MonsterInstructor owned by the same owner). With
 * no CurrentTraining the monster gains XP on every tick. With a CurrentTraining it counts time
 * until the entity is replaced by one built from the option's template, or, for UltimateSkill,
 * until the option is simply cleared. Hand-pickup callbacks choose an instructor and an option
 * when the monster is dropped, EffectivePriority finds or takes over an instructor, and PerformAll
 * runs DoTraining while the animation plays. The link is two-sided: this.instructor and
 * instructor.Trainee are set and cleared together. Assigning CurrentTraining also moves focus
 * points on the ImpersonateManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server {
    [AutoAddComponent(typeof (ProductionWalkBetweenWorkplaces))]
    [Description("Monster goes to arena to train new skills.")]
    public class MonsterTraining :
        MonsterActivity,
        IActivityPerformAll,
        IBrainDescription      
    {
        /// <summary>
        /// Null means XP training; otherwise holds the upgrade or skill being trained and its
        /// progress.
        /// </summary>
        [Hidden]
        [Persist]
        [Synch]
        MonsterTraining.TrainingOption currentTraining;
        [Hidden]
        [Persist]
        MonsterInstructor instructor;

        /// <summary>
        /// Not serialized, so OnEndCreate fetches or adds it again on every creation.
        /// </summary>
        [NonSerialized]
        ProductionWalkBetweenWorkplaces animBrain;

        /// <summary>
        /// True between SetWorking(true) and SetWorking(false); TrySetInstructor never takes over
        /// an instructor whose trainee has this set.
        /// </summary>
        [Persist]
        [Hidden]
        bool setCurrentlyProducingFlag;

        [Description("'Disable' unit while its training (combat-ignore, remove collider etc.)")]
        [Persist]
        public bool stasisWhileTraining;

        [Persist]
        [Hidden]
        public bool isInStasis;

        [Hidden]
        [Persist]
        public bool PickedUpWhileActiveTraining;

        /// <summary>
        /// Rewritten by SetTrainingOption (item's InstructorIndex) and SetTrainingForXp (-1), then
        /// reused on the next drop.
        /// </summary>
        [Persist]
        [Description("The Training-Index to use as default when unit is dropped on arena. -1 is XP")]
        int defaultTrainingOptionIndex = -1;


        public MonsterTraining.TrainingOption CurrentTraining {
            get {
                return this.currentTraining;
            }
            // The setter keeps focus points in step with the option. Example: template worth 5,
            // HiringInfo worth 2, no current option gives diff 3, so FocusPoints rises by 3 and
            // ReservedFocusPoints becomes 3; clearing later subtracts those 3. The early return
            // makes currentTraining non-null whenever value is null here.
            private set {
                if (this.currentTraining == value)
                    return;

                var impersonateManager = this.Entity.GetManager<ImpersonateManager>(false);
                if (impersonateManager != null) {
                    if (value == null) {
                        impersonateManager.FocusPoints = impersonateManager.FocusPoints - this.currentTraining.ReservedFocusPoints;
                    } else {
                        int diff = this.CalculateFocusPointDifference(value.Template);
                        impersonateManager.FocusPoints = impersonateManager.FocusPoints + diff;
                                    // diff already has the old reservation subtracted, so the sum
                                    // is the full template cost minus HiringInfo. Example: old
                                    // reserved 3, new template 7, HiringInfo 2 gives diff 2,
                                    // FocusPoints rises by 2 and the new reservation is 5.
                                    value.ReservedFocusPoints = diff + (this.currentTraining != null ? this.currentTraining.ReservedFocusPoints : 0);
                    }
                }

                // The field is written only after the adjustment because
                // CalculateFocusPointDifference reads the old CurrentTraining.
                ServerUtils.Set<MonsterTraining.TrainingOption>(this, 16921, ref this.currentTraining, value);
            }
        }

        /// <summary>
        /// Scaled by ArenaUpgradeSpeedFactor to match DoTraining, which adds 1/factor per tick
        /// against the unscaled TrainingTime. Example: TrainingTime 60 and factor 2 take 120 ticks,
        /// the value reported here.
        /// </summary>
        [Hidden]
        [Persist]
        [Synch]
        float CurrentTotalTrainingTime {
            get {
                return (this.CurrentTraining != null ?
                this.CurrentTraining.TrainingTime * this.Entity.GetManager<PlayerStats>().ArenaUpgradeSpeedFactor :
                0 );
            }
        }

        public override float BasePriority {
            get {
                return Constants.Instance.PriorityTraining;
            }
        } 

        /// <summary>
        /// The getter has side effects: it may drop, look up or take over an instructor before
        /// returning a priority.
        /// </summary>
        public override float EffectivePriority {
            get {
                // In stasis the activity is kept on top so the disabled unit is not moved to
                // something else.
                if (this.isInStasis) {
                    return 1000.0f;
                }
                if (this.CurrentTrainingIsInvalid()) {
                    this.ClearInstructor();
                    return 0;
                }

                // The instructor was claimed by another trainee, so only this side of the link is
                // dropped.
                if (this.instructor.IsValid() && this.instructor.Trainee != this) {
                    this.ClearInstructor();
                }

                // A running activity with no instructor gets 0 so it ends; a new instructor is
                // searched for only when the activity is not running.
                if (!this.instructor.IsValid()) {
                    if (this.Running)
                        return 0.0f;

                    this.TrySetInstructor();
                }

                if (!this.instructor.IsValid()) {
                    return 0.0f;
                }


                // XP training at an instructor that gives no XP cannot progress, so the instructor
                // is released for others.
                if (this.CurrentTraining == null && this.instructor.XpTrainingPerSecond == 0) {
                    this.ClearInstructor();
                    return 0;
                }

                if (!this.Entity.IsReachable(this.instructor.Entity.Location.Position))
                    return 0;
                return base.EffectivePriority;
            }
        }

        /// <summary>
        /// Only runs while an option is set, so XP-only monsters never pick up an instructor here.
        /// It first adopts an instructor that already names this monster as trainee, then the
        /// nearest free active one whose reservation time has passed, and last the nearest one
        /// whose trainee is only doing XP, is not working and has no hand interest.
        /// </summary>
        void TrySetInstructor() {
            if (this.CurrentTraining == null)
                return;

            this.instructor = Enumerable.FirstOrDefault(World.CmpList<MonsterInstructor>(this.Entity.Owner), m => m.Trainee == this);
            if (this.instructor != null) {
                LoggingBase<IComponent>.Warn(this, "Non-critical mismatch between MonsterInstructor.Trainee and MonsterTraining.instructor. Let Robin investigate");
                return;
            }

            // Instructors blocked by CanBeAutomaticallyReservedAt are skipped; that time is pushed
            // 5 units ahead whenever one is taken over or an option is set.
            var activeInstructors = World.CmpList<MonsterInstructor>(this.Entity.Owner).Where(m => m.EffectiveIsActive && AI.Time >= m.CanBeAutomaticallyReservedAt).ToArray();

            //find free
            this.instructor = this.FindNearest(activeInstructors.Where(m => m.Trainee == null));
            if (this.instructor != null) {
                this.instructor.Trainee = this;
                return;
            }

            //find taken
            this.instructor = this.FindNearest(activeInstructors.Where(m => m.Trainee != null && m.Trainee.CurrentTraining == null && !m.Trainee.setCurrentlyProducingFlag && !m.Trainee.HasEvilInterest));
            // The displaced trainee loses its hand interest and its link before this monster takes
            // the instructor.
            if (this.instructor != null) {
                this.instructor.Trainee.StopEvilInterest();
                this.instructor.Trainee.ClearInstructor();
                this.instructor.Trainee = this;
                this.instructor.CanBeAutomaticallyReservedAt = AI.Time + 5;
            }
        }

        /// <summary>
        /// Pickup handlers are registered only for newly created entities, while the fight and
        /// death handlers use the non-serialized registration and are added on every call.
        /// </summary>
        public override void OnEndCreate(bool isNewCreated) {
            base.OnEndCreate(isNewCreated);
            if (isNewCreated) {
                EvilHandPickup pickup = this.Entity.Pickup;
                if (pickup != null) {
                    pickup.Pickup.Register0(this.OnPickup);
                    pickup.OnDecideEvilInterest.Register(this.OnDecideEvilInterest);
                    pickup.PutdownFinished.Register0(this.OnPutdownFinished);
                }
            }

            // In stasis mode, starting a fight or dying cancels both the instructor and the
            // option.
            if (this.stasisWhileTraining) {
                this.Entity.Cmp<FightActivity>()?.FightStart.Register0_NonSerialized(this.ClearInstructorAndTraining);
                this.Entity.Combat?.Died.Register0_NonSerialized(this.ClearInstructorAndTraining);
            }

            this.animBrain = this.Entity.CmpOrAdd<ProductionWalkBetweenWorkplaces>();
        }

        private void ClearInstructorAndTraining() {
            this.ClearInstructor();
            this.CurrentTraining = null;
        }

        private void OnPickup() {
            this.StopEvilInterest();
            // Remembers whether the monster was at work when lifted.
            this.PickedUpWhileActiveTraining = this.setCurrentlyProducingFlag;
        }

        void OnPutdownFinished() {
            // A monster dropped outside an Arena or ConjurationHall with no pending option gives
            // up its instructor.
            if (Room.Get<Arena>(this.Entity.Location.Tile) == null && Room.Get<ConjurationHall>(this.Entity.Location.Tile) == null && this.CurrentTraining == null) {
                ClearInstructor();
            }
            this.PickedUpWhileActiveTraining = false;
        }

        /// <summary>
        /// Offers the nearest instructor that is free or needs no activation worker as a drop
        /// target. The limit compares squared distances with (2 × EvilInterestDistance)²: with
        /// EvilInterestDistance 5 the limit is 100, so targets up to 10 units away qualify.
        /// </summary>
        void OnDecideEvilInterest(EvilHandPickup.DecideEvilInterest decider) {
            Pos place = this.Entity.Location.Position;
            var activeInstructors = World.CmpList<MonsterInstructor>(this.Entity.Owner).Where(m => m.Trainee == null||!m.NeedsActivationWithWorker);
            var instructorPair = activeInstructors.MinItemAndDistance(s => s.Entity.Location.Position.DistanceSq(place));
            var instructor = instructorPair.First;
            if (instructor == null || instructorPair.Second > Constants.Instance.EvilInterestDistance * Constants.Instance.EvilInterestDistance * 4)
                return;

            decider.Register(MathEx.Sqrt(instructorPair.Second), instructorPair.First.Entity, o => {
                // The callback runs only if this target is chosen. It validates, picks an option
                // index, then relinks.
                if (!instructor.EffectiveIsActive) {
                    RPopup.Add(this.Entity.Owner, Loca.error_pentagram_not_active);
                    return;
                }


                int tier;
                var training = this.GetAvailableTraining(out tier);
                // No items at this tier. At an instructor without XP this is an error naming the
                // next tier, or max tier when tier is 3 or more or there is no ring menu. At an XP
                // instructor it is rejected only at max level.
                if (training == null || training.Count == 0) {
                    if (instructor.XpTrainingPerSecond == 0) {
                        var provider = this.Entity.Cmp<MonsterTrainingProvider>();
                        if (provider != null && Enumerable.Any(provider.GetRingMenu())) {
                            if (tier < 3) {
                                RPopup.Add(this.Entity.Owner, Loca.error_upgrade_tier_reached);
                            } else {
                                RPopup.Add(this.Entity.Owner, Loca.error_upgrade_max_tier_reached);
                            }
                        } else {
                            RPopup.Add(this.Entity.Owner, Loca.error_upgrade_max_tier_reached);
                        }

                        return;
                    } 
                    
                    if (this.IsMaxLevel()) {
                        RPopup.Add(this.Entity.Owner, Loca.error_max_level_reached);
                        return;
                    }
                }

                // With no stored default, exactly one item and an instructor that gives no XP,
                // that item is chosen automatically once the focus points fit.
                var useIndex = this.defaultTrainingOptionIndex;
                if(useIndex == -1 && training != null && training.Count == 1 && instructor.XpTrainingPerSecond == 0) {
                    int focusPoints = this.CalculateFocusPointDifference(training[0].Template);
                    if (focusPoints > 0) {
                        var impersonateManager = this.Entity.GetManager<ImpersonateManager>(false);
                        if (impersonateManager != null && impersonateManager.FocusPoints + focusPoints > impersonateManager.FocusPointsMax) {
                            RPopup.Add(this.Entity.Owner, Loca.builderror_not_enough_focus_points);
                            return;
                        }
                    }
                    //auto select training
                    useIndex = training[0].InstructorIndex;
                }
                // Index -1 still means XP, which is refused when there is no XP to give or the
                // monster is at max level.
                if (useIndex == -1) {
                    if (instructor.XpTrainingPerSecond == 0) {
                        RPopup.Add(this.Entity.Owner, tier >= 3 ? Loca.error_upgrade_max_tier_reached : Loca.error_upgrade_tier_reached);
                        return;
                    } else if (this.IsMaxLevel()) {
                        RPopup.Add(this.Entity.Owner, Loca.error_max_level_reached);
                        return;
                    }
                }

                // The old instructor is released before relinking, and SetTrainingOptionIndex
                // comes last because it checks the new link through
                // InstructorInvalidOrSuddenlyBusy.
                this.ClearInstructor();
                this.OnEvilInterest(o);
                this.instructor = instructor;
                instructor.Trainee = this;
                this.SetTrainingOptionIndex(useIndex);

            }, null);
        }

        List<MonsterTrainingItem> GetAvailableTraining() {
            int tier;
            return this.GetAvailableTraining(out tier);
        }

        List<MonsterTrainingItem> GetAvailableTraining(out int tier) {
            // Tier comes from the first ThroneRoom of the owner, or 0 if there is none. Items
            // above it are left out, and provider order is kept.
            tier = World.CmpList<ThroneRoom>(this.Entity.Owner).FirstOrDefault()?.Tier ?? 0;

            var rmm = ManagerComponent<RingMenuManager>.GetInstance(this.Entity.Owner, true);
            MonsterTrainingProvider provider = this.Entity.Cmp<MonsterTrainingProvider>();
            var result = new List<MonsterTrainingItem>();
            if (provider == null || provider.ringMenu == null) 
                return result;
            foreach (var template in provider.ringMenu) {
                // Null templates and templates that do not map to a MonsterTrainingItem are
                // skipped.
                if (template == null)
                    continue;

                MonsterTrainingItem item = rmm.GetItem(template) as MonsterTrainingItem;
                if (item == null)
                    continue;

                if (item.Tier > tier)
                    continue;

                result.Add(item);
            }
            return result;
        }

        /**Raised, when the training of a Monster is changed*/
        public static EventRegistrar<Action<Entity, MonsterTraining.TrainingStateType>, Entity, MonsterTraining.TrainingStateType> TrainingChanged {
            get {
                return new EventRegistrar<Action<Entity, MonsterTraining.TrainingStateType>, Entity, MonsterTraining.TrainingStateType>(null, "TrainingChanged");
            }
        }

        public void SetTrainingOptionIndex(int index) {
            // Any negative index selects XP training.
            if (index < 0) {
                this.SetTrainingForXp();
                return;
            }
            var list = this.GetAvailableTraining();
            // The item is looked up by InstructorIndex. No match falls back to XP training.
            if (!list.Any(a => a.InstructorIndex == index)) {
                this.SetTrainingForXp();
                return;
            }
            this.SetTrainingOption(list.FirstOrDefault(a => a.InstructorIndex == index));
        }


        /// <summary>
        /// A null item cancels the option and releases the instructor. A new template first passes
        /// the focus-point limit and the instructor check, then becomes a fresh option. Its Option
        /// field is not set here, so it stays at the enum default MonsterUpgrade.
        /// </summary>
        public void SetTrainingOption(MonsterTrainingItem training) {
            if (this.instructor.IsValid()) {
                this.instructor.CanBeAutomaticallyReservedAt = AI.Time + 5;
            }

            if (training != null) {
                // Remembered even when the call is later refused, so the next drop reuses this
                // index.
                this.defaultTrainingOptionIndex = training.InstructorIndex;
            }
            var template = training == null ? null : training.Template;
            // Re-selecting the same template returns before the refresh and notification steps
            // below.
            if (this.CurrentTraining != null && this.CurrentTraining.Template == template)
                return;

            if (template == null) {
                this.CurrentTraining = null;

                this.ClearInstructor();

                var raise = TrainingChanged;
                raise.Raise(this.Entity, TrainingStateType.Canceled);

            } else {
                int focusPoints = this.CalculateFocusPointDifference(template);
                // Only a net increase is checked. Example: FocusPoints 8, max 10, cost 3 means 8 +
                // 3 exceeds 10, so the option is refused with a popup.
                if (focusPoints > 0) {
                    var impersonateManager = this.Entity.GetManager<ImpersonateManager>(false);
                    if (impersonateManager != null && impersonateManager.FocusPoints + focusPoints > impersonateManager.FocusPointsMax) {
                        RPopup.Add(this.Entity.Owner, Loca.builderror_not_enough_focus_points);
                        return;
                    }
                }

                // Without a valid instructor linked to this monster nothing is started and no
                // focus points move.
                if (this.InstructorInvalidOrSuddenlyBusy()) {
                    return;
                }

                var t = new MonsterTraining.TrainingOption();
                t.Template = template;
                t.TrainingTime = training.Time;
                t.TimeAlreadyDone = 0;
                this.CurrentTraining = t;

                TrainingChanged.Raise(this.Entity, TrainingStateType.Started);

               
            }

            this.Entity.Brain.RefreshLatestActivityInfo();
            // Pushes the recomputed total time, which depends on the option just set.
            Dirty_MonsterTraining.CurrentTotalTrainingTime(this, this.CurrentTotalTrainingTime);

            HordeHiredThink hiredThink = this.Entity.Cmp<HordeHiredThink>();
            if (hiredThink != null) {
                hiredThink.CheckHasBetterActivity();
            }
        }

        /// <summary>
        /// Net focus cost of switching to template: its focus points minus those in this entity's
        /// HiringInfo, minus what the current option already reserved. Example: 7 − 2 − 3 = 2.
        /// </summary>
        int CalculateFocusPointDifference(EntityTemplate template) {
            int focusPoints = HiringInfo.GetFocusPoints(template);
            HiringInfo hiringInfo = this.Entity.Cmp<HiringInfo>();
            if (hiringInfo != null) {
                focusPoints = focusPoints - hiringInfo.FocusPoints;
            }
            if (this.CurrentTraining != null) {
                focusPoints -= this.CurrentTraining.ReservedFocusPoints;
            }
            return focusPoints;
        }

        /// <summary>
        /// Canceled is raised only if an option was active, and Choosing only if an instructor is
        /// linked.
        /// </summary>
        void SetTrainingForXp() {
            this.defaultTrainingOptionIndex = -1;
            if (this.CurrentTraining != null) {
                var raise = TrainingChanged;
                raise.Raise(this.Entity, TrainingStateType.Canceled);
            }
            this.CurrentTraining = null;

            if (this.instructor.IsValid()) {
                var raise = TrainingChanged;
                raise.Raise(this.Entity, TrainingStateType.Choosing);
            }

            this.Entity.Brain.RefreshLatestActivityInfo();
        }

        private bool InstructorInvalidOrSuddenlyBusy()
        {
          // True when no instructor is linked or its Trainee is another monster; a null Trainee
          // still counts as available.
          return !this.instructor.IsValid()  || (this.instructor.Trainee != null && this.instructor.Trainee != this);
        }

        /// <summary>
        /// The activity stops when the option turns invalid or the instructor is lost; the third
        /// watch repeats the instructor check every 0.5.
        /// </summary>
        public override void OnPush()
        {
          base.OnPush();

          Thought.When(this.CurrentTrainingIsInvalid).Stop();
          Thought.When(this.InstructorInvalidOrSuddenlyBusy).Stop();
          Thought.Every(0.5f).When(this.InstructorInvalidOrSuddenlyBusy).Stop();
        }

        /// <summary>
        /// DoTraining runs for each tick of the workplace animation, and the wait aborts if the
        /// instructor's Workstation goes away.
        /// </summary>
        public IEnumerable<BrainInstruction> PerformAll() {
            this.animBrain.DoWhilePlaying(this.DoTraining);
            yield return this.Wait<Workstation>(this.animBrain, this.instructor.Entity.Cmp<Workstation>(), BrainAbortAction.Abort);
        }

        public override void OnPop()
        {
          // During a save pass, stasis and the stasis-mode option are left as they are.
          if (!GameLogicServer.BeforeSave)
          {
            this.SetStasis(false);
            if (this.stasisWhileTraining)
              this.CurrentTraining = null;
          }
          if (this.instructor.IsValid())
            this.SetWorking(false);
          if (this.CurrentTrainingIsInvalid())
            this.ClearInstructor();
          base.OnPop();
        }

        /// <summary>
        /// Marks this entity as working at the instructor's Workstation and starts or stops the
        /// animation, but only when a free workplace configuration has an animation id. The flag
        /// follows state even without a Workstation.
        /// </summary>
        void SetWorking(bool state) {
            Workstation ws = this.instructor.Entity.Cmp<Workstation>();
            if (ws != null) {
                ws.SetWorkingHere(this.Entity, state);
                var freeWs = ws.GetAllFreeWorkplaceConfigurations(this.Entity).FirstOrDefault();
                if (freeWs.AnimationId != null) {
                    ws.SetWorking(ws.Workplaces.First(), state, freeWs, this.Entity);
                }
            }
            this.setCurrentlyProducingFlag = state;
        }

        /// <summary>
        /// Called once per animation tick and returns Stop() to end the activity or null to
        /// continue.
        /// </summary>
        public BrainInstruction DoTraining() {
            if (this.stasisWhileTraining)
                this.SetStasis(true);

            if (!this.setCurrentlyProducingFlag && this.instructor != null)
                this.SetWorking(true);

            // XP path: grants XpTrainingPerSecond each tick, stopping once the monster reaches max
            // level.
            if (this.CurrentTraining == null && this.instructor != null) {
                PerkLevelUpBasicCombat perk = this.Entity.Cmp<PerkLevelUpBasicCombat>();
                if (perk != null) {
                    perk.ReceiveXP(this.instructor.XpTrainingPerSecond, true);
                }
                return this.CurrentTrainingIsInvalid() ?this.Stop() : null;
            } else {
                this.CurrentTraining.TimeAlreadyDone += 1.0f / this.Entity.GetManager<PlayerStats>().ArenaUpgradeSpeedFactor;
                Dirty_MonsterTraining.CurrentTraining(this, this.CurrentTraining);

                if (this.CurrentTraining.TimeAlreadyDone >= this.CurrentTraining.TrainingTime) {
                    // Upgrade finished: the instructor is released (and its activation skill
                    // stopped), and a new entity from the template takes over this one.
                    if (this.CurrentTraining.Option == MonsterTraining.TrainingOption.OptionEn.MonsterUpgrade) {

                        if (!this.InstructorInvalidOrSuddenlyBusy()) {
                            if (this.instructor.NeedsActivationWithWorker) {
                                this.instructor.Entity.Child<Skill>(this.instructor.ActivationWorkerSkill).StopSkill();
                            }
                            this.ClearInstructor();
                        }

                        RSoundManager.PlaySound(this.Entity.Owner, this.Entity, "unit_upgrade", false);

                        var newEntity = this.Entity.BeginCreate(this.CurrentTraining.Template);

                        foreach (var upgraded in this.Entity.CmpList<IMonsterUpgraded>()) {
                            upgraded.UpgradeMonsterTo(newEntity);
                        }
                        
                        // Heroic perk buffs aimed at the old entity are collected before it is
                        // destroyed and are destroyed after it.
                        var perks = World.CmpList<HeroicPerk>(this.Entity.Owner).Where(p => p.Buff.IsValid() && p.Buff.CurrentTargets.Contains(this.Entity)).ToArray();
                        World.EndCreate(newEntity);

                        RTSSelectionManager selectionManager = this.Entity.GetManager<RTSSelectionManager>(false);
                        if (selectionManager != null) {
                            selectionManager.ReplaceEntityInSelections(this.Entity, newEntity);
                        }
                        World.Destroy(this.Entity);
                        foreach (var hp in perks) {
                            World.Destroy(hp);
                        }

                        TrainingChanged.Raise(newEntity, TrainingStateType.Finished);

                    }
                    // After an upgrade this entity has been destroyed, so clearing and stopping
                    // are skipped. An UltimateSkill option just ends here.
                    if (this.IsValid()) {
                        this.CurrentTraining = null;
                        return this.Stop();
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Each toggle raises or lowers the Ignored, Disabled and PreventPicking counters once. The
        /// guard keeps increases and decreases paired, so repeated calls with the same value do
        /// nothing.
        /// </summary>
        void SetStasis(bool value) {
            if (this.isInStasis == value)
                return;
            this.isInStasis = value;
            if (this.Combat != null) {
                this.Combat.Ignored.IncDec(value, this);
            }
            if (this.Entity.Body != null) {
                this.Entity.Body.Disabled.IncDec(value, "TrainingStasis");
            }
            if (this.Entity.Pickup != null) {
                this.Entity.Pickup.PreventPicking.IncDec(value, null);
            }
        }

        /// <summary>
        /// The instructor's Trainee is cleared only if it is this monster, so one that was already
        /// taken over keeps its new trainee.
        /// </summary>
        void ClearInstructor() {
            if (this.instructor.IsValid()) {
                if (this.instructor.Trainee == this) {
                    this.instructor.Trainee = null;
                }
                if (this.setCurrentlyProducingFlag) {
                    this.SetWorking(false);
                }
            }
            this.instructor = null;
        }

        /// <summary>
        /// Clearing through the property returns reserved focus points before the instructor is
        /// released.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            this.CurrentTraining = null;
            this.ClearInstructor();
        }

        /// <summary>
        /// An option with no template is invalid. XP training is invalid at max level.
        /// </summary>
        bool CurrentTrainingIsInvalid() {
            if (this.CurrentTraining != null) {
                if (this.CurrentTraining.Template == null)
                    return true;
            } else {
                return this.IsMaxLevel();
            }
            return false;
        }

        /// <summary>
        /// A missing PerkManager or PerkLevelUpBasicCombat counts as max level, so such entities
        /// never qualify for XP training.
        /// </summary>
        bool IsMaxLevel() {
            PerkManager perkManager = this.Entity.GetManager<PerkManager>(false);
            if (perkManager == null) {
                return true;
            }
            PerkLevelUpBasicCombat perkLevelUp = this.Entity.Cmp<PerkLevelUpBasicCombat>();
            if (perkLevelUp == null) {
                return true;
            }
            return perkLevelUp.Level >= perkManager.MaxLevel;
        }






        /// <summary>
        /// Training option with persisted progress; DoTraining moves TimeAlreadyDone towards
        /// TrainingTime.
        /// </summary>
        public class TrainingOption {
            [Persist]
            [Constant]
            public TrainingOption.OptionEn Option;
            [Persist]
            [Constant]
            public EntityTemplate Template;
            [Hidden]
            [Persist]
            public float TimeAlreadyDone;
            [Persist]
            [Constant]
            public float TrainingTime = 60f;
            [Hidden]
            [Persist]
            public int ReservedFocusPoints;

            public enum OptionEn {
                MonsterUpgrade,
                UltimateSkill
            }
        }

        public enum TrainingStateType : byte {
            NotInTraining,     //Monster is in Idle or working
            Choosing,          //Set on Monster Selection. Only works, if the Monster has an instructor
            Started,           //When an option choosen was choosen
            Canceled,          //Canceled the Option
            Finished           //After upgrade finish
        }

        /// <summary>
        /// With no option the activity is reported as XP training, otherwise as an upgrade.
        /// </summary>
        public ActivityInfo ActivityInfo {
            get {
                return new ActivityInfo {
                    ActivityDescription = this.CurrentTraining == null ? Loca.activity_arena_training : Loca.activity_arena_upgrade,
                    ActivityType = this.CurrentTraining == null ? ActivityTypeEn.Training_XP : ActivityTypeEn.Training_Upgrade
                };
            }
        }
    }
}
