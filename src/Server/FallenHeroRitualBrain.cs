/*
 * Runs a scripted ritual in which this entity walks to a grave held in a global script variable,
 * starts skills on the grave and on itself, and stays for a set duration. The activity is
 * startable only when Active and Triggered. Triggered is set when the entity interacts with the
 * grave or when the pickup interest callback picks the grave. While it runs, counters keyed by
 * this activity hold the body and block picking, user input and rallying. OnPop undoes them, stops
 * both skills and raises the finished event once the end time has passed.
 */
using Seltalia.Server.Scripting;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class FallenHeroRitualBrain : Activity, IActivityPerform, IActivityPriorized, IBrainStartActivity, IBrainStartActivityDeactivatable
    {
        #region Persist

        /// <summary>
        /// Name of the global script variable holding the grave; it is looked up again on every
        /// use.
        /// </summary>
        [GlobalScriptVariable(Type = typeof(Entity)), Persist]
        private string graveVariable;

        [OwnChild, Persist]
        private EntityTemplate fallenHeroInteractionSkill;

        [EvilRequireComponent(typeof(Skill)), Persist]
        private EntityTemplate graveInteractionSkill;

        [Persist]
        private float ritualDuration;

        [Hidden, Persist]
        public bool Active;

        [Persist, Hidden]
        public bool Triggered;

        /// <summary>
        /// Absolute AI time at which the ritual ends; zero means no ritual is in progress.
        /// </summary>
        [Persist, Hidden]
        private float ritualFinishedTime;

        [Persist]
        private GameEventType finishedEvent = GameEventType.MapSpecific1;

        #endregion

        #region IBrainStartActivity Members

        public bool CanBeUsedAsStartActivity
        {
            get { return Active && Triggered; }
        }

        #endregion

        #region IActivityPriorized Members

        public int ActivityPriority
        {
            get { return 700; }
        }

        #endregion

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);

            // Unlike registrations guarded by isNewCreated, these run on every creation.
            if (Entity.Pickup != null)
            {
                Entity.Pickup.OnDecideEvilInterest.Register_NonSerialized(OnDecideEvilInterest);
            }

            Entity grave = World.Cmp<ScriptManager>().GetValue<Entity>(graveVariable);

            if (grave != null && grave.Interactable != null)
            {
                grave.Interactable.InteractedWith.Register_NonSerialized(OnInteracted);
            }
            else
            {
                LoggingBase<IComponent>.Warn(this, "Could not find Interactable of grave in variable '{0}'", graveVariable);
            }
        }

        void OnInteracted(Interactor interactor, Interactable interactedWith)
        {
            // Only interactions by this entity count, and only while Active; CheckBrain then lets
            // the brain choose this activity.
            if (!Active || interactor.Entity != Entity)
            {
                return;
            }

            Triggered = true;
            Entity.Brain.CheckBrain();
        }

        void OnDecideEvilInterest(EvilHandPickup.DecideEvilInterest decider)
        {
            if (!Active)
            {
                return;
            }

            Entity grave = World.Cmp<ScriptManager>().GetValue<Entity>(graveVariable);
            if (grave == null)
            {
                return;
            }

            // The grave is offered as an interest only within EvilInterestDistance, ranked by its
            // distance.
            float dist = grave.Location.Position.Distance(Entity.Location.Position);
            if (dist > Constants.Instance.EvilInterestDistance)
            {
                return;
            }

            decider.Register(dist, grave, StartUsingInteractable);
        }

        void StartUsingInteractable(Entity interactable)
        {
            Triggered = true;
        }

        public override void OnPush()
        {
            base.OnPush();

            // Each increment here is keyed by this activity and matched by a decrement in OnPop.
            // Adding one without the other would leave the entity held or locked.
            if (Entity.Pickup != null)
                Entity.Pickup.PreventPicking.Increment(this);

            RtsControlledActivity rts = Entity.Cmp<RtsControlledActivity>();
            if (rts != null)
                rts.BlockUserInput.Increment(this);

            Entity.Body.Hold.Increment(this);
            Entity.Cmp<CanBeRallied>().IgnoreRally.Increment(this);
        }

        public BrainInstruction Perform()
        {
            Entity grave = World.Cmp<ScriptManager>().GetValue<Entity>(graveVariable);
            // Clearing Triggered keeps the activity from being chosen again until a new trigger.
            if (!grave.IsValid())
            {
                Triggered = false;
                return Abort("Grave is not valid");
            }

            // Within 0.2 units the entity counts as at the grave; otherwise it walks there, and a
            // failed move aborts.
            if (!grave.Location.Position.InRange(Entity.Location.Position, 0.2f))
            {
                return MoveTurn(grave.Location.location, BrainAbortAction.Abort);
            }

            if (graveInteractionSkill != null)
            {
                Skill graveSkill = grave.Child<Skill>(graveInteractionSkill);
                // Started only if it is not already running, because Perform repeats after each
                // wait.
                if (graveSkill != null && !graveSkill.Running)
                {
                    graveSkill.StartSkill(Skill.SkillData.FromMyself());
                }
            }

            // The end time is set on the first Perform at the grave and then kept. For example,
            // duration 10 at time 100 gives 110, and at time 105 the wait is 5.1.
            if (ritualFinishedTime == 0)
            {
                ritualFinishedTime = AI.Time + ritualDuration;
            }

            float timeRemaining = ritualFinishedTime - AI.Time + 0.1f; // always wait one more tick for the ritual to end

            if (timeRemaining > 0)
            {
                // A teleport during the ritual clears Triggered and stops it.
                Thought.WhenEvent<System.Action<Entity>, Entity>(Entity.Location.OnTeleport).Do(StopTriggered);

                if (fallenHeroInteractionSkill != null)
                {
                    Skill skill = Entity.Child<Skill>(fallenHeroInteractionSkill);
                    if (skill != null && !skill.Running)
                    {
                        skill.StartSkillOnMyself();
                    }
                }

                return Wait(timeRemaining);
            }

            // Past the end time the ritual is done; Triggered is cleared so it does not start
            // again.
            Triggered = false;
            return Stop();
        }

        public override void OnPop()
        {
            base.OnPop();

            if (graveInteractionSkill != null)
            {
                Entity grave = World.Cmp<ScriptManager>().GetValue<Entity>(graveVariable);
                if (grave.IsValid())
                {
                    Skill graveSkill = grave.Child<Skill>(graveInteractionSkill);
                    if (graveSkill != null && graveSkill.Running)
                    {
                        graveSkill.StopSkill();
                    }
                }
            }

            if (fallenHeroInteractionSkill != null)
            {
                Skill skill = Entity.Child<Skill>(fallenHeroInteractionSkill);
                if (skill != null && skill.Running)
                {
                    skill.StopSkill();
                }
            }

            // The finished event is raised only once the end time has passed, so a ritual
            // cut short before its end does not raise it.
            if (ritualFinishedTime != 0 && AI.Time > ritualFinishedTime)
            {
                GameEventManager.Raise(finishedEvent, Entity.Owner);
            }

            // When popped during a save, the end time stays in the persisted field instead of
            // being reset.
            if (!GameLogicServer.BeforeSave)
            {
                ritualFinishedTime = 0;
            }

            if (Entity.Pickup != null)
                Entity.Pickup.PreventPicking.Decrement(this);

            RtsControlledActivity rts = Entity.Cmp<RtsControlledActivity>();
            if (rts != null)
                rts.BlockUserInput.Decrement(this);

            Entity.Body.Hold.Decrement(this);
            Entity.Cmp<CanBeRallied>().IgnoreRally.Decrement(this);
        }

        /// <summary>
        /// Teleport handler; the finished event still depends on whether the end time had passed.
        /// </summary>
        BrainInstruction StopTriggered()
        {
            Triggered = false;
            return Stop();
        }
    }
}
