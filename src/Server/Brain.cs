/*
 * Picks the activity a unit's AI should run and passes that choice to a BrainImpl, which does the
 * actual running. The brain is an activity itself: IBrain.GetCurrentDefaultActivity returns it,
 * and both its Perform and the "SetNewBrain" thought created in OnPush ask GetBestActivity for a
 * ranked choice, then return a start instruction or BrainDead. Death, revival, owner and region
 * events registered in OnEndCreate call CheckBrain, which triggers that thought so the switch
 * happens on a later tick. Pending owner changes and a stack of stun handlers are kept in
 * persisted fields. The save hooks reset the impl before a save and restart it afterwards.
 */
using Seltalia.Server.Scripting;
using Seltalia.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Seltalia.Server
{
    /// <summary>
    /// Most IBrain members are explicit and only forward to impl, so callers reach the runtime
    /// through the interface. The public methods here cover choosing activities, owner changes,
    /// stun handling, activity info for display, and the save lifecycle.
    /// </summary>
    public class Brain : Activity, IComponentPriorized, IComponentSaveCallback, IBrain, IActivityPerform, IValidatableObject
    {
        /// <summary>
        /// A cached copy of Entity, set in OnEndCreate and again after save or load. ToString and
        /// EvilLog use it instead of Entity.
        /// </summary>
        private Entity _entity;

        //keep brain implementation hidden behind interface
        [Persist]
        [Hidden]
        BrainImpl impl;

        /// <summary>
        /// When set, GetBestActivity asserts that the entity has this component and starts it with
        /// StartActivityParam. This only happens if none of the earlier checks matched: stasis,
        /// being carried, death, slapping, stun, orders, charm, gimmick state or fight alert.
        /// </summary>
        [DisplayNullUsingFunction("Editor_GetStartActivityDefault")]
        [AdvancedAllowNoFilter]
        [OwnComponent]
        [ExpectedSceneChanged]
        [Description("Activity that is executed when the unit is created. Leave empty to use the first [StartActivity] found on this unit.")]
        [NeedsInterfaceOrBase(typeof(IActivity))]
        [Persist]
        [NeedsInterfaceOrBase(typeof (IBrainStartActivity))]
        public Type StartActivity;

        [Description("If manually specifying a start activity, you can pass any parameter needed here.")]
        [Persist]
        [Hidden]
        public object StartActivityParam;

        /// <summary>
        /// If this is still null when the brain is newly created, OnEndCreate fills it with the
        /// highest-priority IBrainDiedActivity on the entity. GetBestActivity uses it only when the
        /// unit has Combat and is not alive.
        /// </summary>
        [Hidden]
        [Persist]
        [Description("Activity that is executed when the unit died in combat (ignored if the unit does not have a Combat component).")]
        [OwnComponent]
        [NeedsInterfaceOrBase(typeof(IActivity))]
        [NeedsInterfaceOrBase(typeof(IBrainDiedActivity))]
        [DisplayNullUsingFunction("Editor_GetDiedActivityDefault")]
        [AdvancedAllowNoFilter]
        public Type DiedActivity;

        //properties of activity in progress
        [Persist]
        [Hidden]
        private Stack<ActivityInfo> activityInfoStack;

        /// <summary>
        /// An owner change waiting to be applied, where OwnerEn.Invalid means none is waiting.
        /// HandleUpcomingOwner applies it at the start of Perform and of the SetNewBrain thought.
        /// </summary>
        [Hidden]
        [Persist]
        private OwnerEn upcomingOwner;

        [Description("If manually specifying a died activity, you can pass any parameter needed here.")]
        [Hidden]
        [Persist]
        public object DiedActivityParam;

        /// <summary>
        /// Created in OnPush. SetOwnerNextFrame and CheckBrain trigger it, and its handler then
        /// chooses a new activity.
        /// </summary>
        [Persist]
        [Hidden]
        private Thought setNewBrainThought;
        /// <summary>
        /// Created in OnPush with DoBrainWash, and triggered only by ForceResetBrain.
        /// </summary>
        [Hidden]
        [Persist]
        private Thought forceNewBrainThought;

        //reset brain if going way too fast into a crazy loop
        private int abortsThisFrame;
        /// <summary>
        /// This and abortsThisFrame count the aborted activities seen by Perform within one AI
        /// frame.
        /// </summary>
        private int frameNumberForAbortsThisFrame;

        /// <summary>
        /// The brain itself, with no parameter, is the default activity, so whenever the impl falls
        /// back to the default it lands in Perform and a fresh choice is made.
        /// </summary>
        Pair<IActivity, object> IBrain.GetCurrentDefaultActivity()
        {
            return Pair.Create<IActivity, object>(this, null);
        }

        /// <summary>
        /// Runs when the brain activity is performed: it applies any pending owner change, guards
        /// against abort loops, then starts the best activity with BrainAbortAction.Continue.
        /// </summary>
        BrainInstruction IActivityPerform.Perform()
        {
            HandleUpcomingOwner();
            //check for too many aborts
            if (BrainData != null && BrainData.LastActivityWasAborted)
            {
                // In the same frame each further abort adds one; in a new frame the count restarts
                // at 1. Example: four aborted activities in frame 100 give counts 1, 2, 3, 4, and
                // the fourth one exceeds 3.
                if (frameNumberForAbortsThisFrame == AI.FrameCount)
                {
                    abortsThisFrame++;
                    if (abortsThisFrame > 3)
                    {
                        LoggingBase<IComponent>.Error(this, "Too many brain aborts. Waiting for some seconds.");
                        // Both counters are cleared so that counting starts over once the
                        // three-second wait ends.
                        frameNumberForAbortsThisFrame = 0;
                        abortsThisFrame = 0;
                        return Wait(3f);
                    }
                }
                else
                {
                    frameNumberForAbortsThisFrame = AI.FrameCount;
                    abortsThisFrame = 1;
                }
            }

            ActivityAndParam ac = GetBestActivity();
            if (ac.Activity == null)
            {
                // Nothing is left to run, for example when the unit is dead without a
                // DiedActivity, or is a hologram or a deactivated gimmick.
                return BrainDead();
            }

            return BrainInstruction.Start(ac.Activity, ac.Param, BrainAbortAction.Continue);
        }

        void IBrain.ResetBrain()
        {
            impl.ResetBrain();
        }

        Thought IBrain.CreateThought(IActivity activity)
        {
            return impl.CreateThought(activity);
        }
        void IBrain.RemoveThought(Thought thought)
        {
            impl.RemoveThought(thought);
        }
        void IBrain.RemoveEvent()
        {
            impl.RemoveEvent();
        }
        /// <summary>
        /// Reads and writes go straight to the impl, so the flag lives in the persisted BrainImpl
        /// and not on this component.
        /// </summary>
        bool IBrain.thinking { get { return impl.thinking; }
            set { impl.thinking = value; } }
        bool IBrain.mainActivityEventDisabled { get { return impl.mainActivityEventDisabled; } }
        bool IBrain.DoInvariantThoughts(IActivity upToThisActivity, bool removeDoWork, out bool skipToNextFrame)
        {
            return impl.DoInvariantThoughts(upToThisActivity, removeDoWork, out skipToNextFrame); 
        }
        void IBrain.HandleWork()
        {
            impl.HandleWork();
        }
        bool IBrain.HandleInstruction(BrainInstruction next, IActivity fromActivity, bool removeDoWork)
        {
            return impl.HandleInstruction(next, fromActivity, removeDoWork); 
        }
        bool IBrain.IsPerforming(IActivity activity)
        {
            return impl.IsPerforming(activity);
        }
        BrainImpl IBrain._editor_impl { get { return impl; } }

        void IBrain.EvilLog(string text, params object[] param)
        {
            _entity.Log(text, param);
        }
        /// <summary>
        /// Built from the template name and the entity id, for example "Imp-42" for template "Imp"
        /// and id 42.
        /// </summary>
        string IBrain.ProfilingName { get { return Entity.TemplateNonScene.Name + "-" + Entity.Id; } }
        void IBrain.OnBrokenBrain()
        {
            impl.OnBrokenBrain();
        }
        void IBrain.OnPingPongActivity()
        {
        }

        /// <summary>
        /// Returns the top of the info stack. When the stack is null or empty it returns a new
        /// placeholder with the unknown-activity description, so readers never get null.
        /// </summary>
        [Synch]
        private ActivityInfo activityInfo { get { return (activityInfoStack != null && activityInfoStack.Count > 0) ? activityInfoStack.Peek() : new ActivityInfo() { ActivityDescription = Loca.activity_unknown }; } }

        /// <summary>
        /// If the SetNewBrain thought exists, the owner is stored and applied on the next pass of
        /// that thought. Without the thought, the owner is changed at once.
        /// </summary>
        public void SetOwnerNextFrame(OwnerEn newOwner)
        {
            if (setNewBrainThought.IsValid())
            {
                setNewBrainThought.TriggerIfNotTriggered();
                upcomingOwner = newOwner;
            }
            else
            {
                Entity.Owner = newOwner;
            }
        }

        /// <summary>
        /// Each read creates a new registrar bound to the event name "OnActivityChanged".
        /// PushActivityInfo raises it with the entity and its current info.
        /// </summary>
        public static EventRegistrar<Action<Entity, ActivityInfo>, Entity, ActivityInfo> OnActivityChanged
        {
            get { return new EventRegistrar<Action<Entity, ActivityInfo>, Entity, ActivityInfo>(null, "OnActivityChanged"); }
        }

        /// <summary>
        /// Named in the DisplayNullUsingFunction attribute on StartActivity, to show in the editor
        /// what a null value resolves to.
        /// </summary>
        static string Editor_GetStartActivityDefault(IPropertyAccess property)
        {
            return Editor_GetActivityDefault<IBrainStartActivity>(property);
        }

        static string Editor_GetDiedActivityDefault(IPropertyAccess property)
        {
            return Editor_GetActivityDefault<IBrainDiedActivity>(property);
        }

        /// <summary>
        /// Scans the entity's components for types that implement T. For each one it creates a
        /// throwaway instance with Activator.CreateInstance, which needs a parameterless
        /// constructor, only to read ActivityPriority. A higher priority replaces the best
        /// candidate and clears any tie. An equal priority records a rival. Example: A and B at 5
        /// give "&lt;error&gt; (A or B)", but adding C at 7 gives "&lt;auto&gt; (C)".
        /// </summary>
        static string Editor_GetActivityDefault<T>(IPropertyAccess property) where T : IActivityPriorized
        {
            Type best = null;
            int bestPriority = int.MinValue;
            Type bestButFollowUp = null;

            IEntityAccess entity = property.GetComponent().Entity;
            foreach (IComponentAccess com in entity.Components)
            {
                Type type = com != null ? com.Type : null;
                if (type == null)  //function will be called with Component.type not always being set. Avoid nullrefs.
                    continue;

                if (!typeof (T).IsAssignableFrom(type))
                    continue;

                IActivityPriorized prio = (IActivityPriorized)Activator.CreateInstance(type);

                if (prio.ActivityPriority < bestPriority)
                    continue;

                // The best == null test makes the first matching type win even when its priority
                // is int.MinValue.
                if (prio.ActivityPriority > bestPriority || best == null)
                {
                    best = type;
                    bestPriority = prio.ActivityPriority;
                    bestButFollowUp = null;
                }
                else if (prio.ActivityPriority == bestPriority)
                {
                    bestButFollowUp = type;
                }
            }

            // Nothing matched, so the text names the fallbacks for AI or human owners, as a hint
            // in the editor.
            if (best == null)
            {
                if (entity.Owner.IsAI())
                    return "<nothing> (IdleReturnToPosition)";
                else if (entity.Owner.IsHuman())
                    return "<nothing> (HordeHiredThink or DemonThink)";
                else
                    return "<nothing>";
            }
            
            if (bestButFollowUp != null)
                return "<error> (" + best.Name + " or " + bestButFollowUp.Name + ")";

            return "<auto> (" + best.Name + ")";
        }

        /// <summary>
        /// Pushes a handler for activity a onto handleStun, which works as a stack. It also hooks
        /// the activity's thought to the Stunned event, but the hook only acts while this handler
        /// is on top.
        /// </summary>
        public void AddStunHandler(Activity a)
        {
            StunHandler h;
            handleStun.Add(h = new StunHandler() { 
                activity = a,
            brain = this});

            a.Thought.WhenEvent(Entity.Combat.Stunned.OnActivated).Do(h.PushStunIfCurrentHandler); 
        }
        /// <summary>
        /// Removal is expected in reverse order of adding. If a is not on top, a failure is logged
        /// and every handler entry for a is removed wherever it sits.
        /// </summary>
        public void RemoveStunHandler(Activity a)
        {
            if (IsStunHandler(a))
                handleStun.RemoveAt(handleStun.Count - 1);
            else
            {
                LoggingBase<IComponent>.Fail(a, "Trying to remove a stun handler {0} that is not the current handler {1}", a, handleStun.LastOrDefault());
                handleStun.RemoveAll(h => h.activity == a);
            }
        }
        /// <summary>
        /// True only when a owns the most recently added handler. An empty list gives false.
        /// </summary>
        public bool IsStunHandler(Activity a)
        {
            if (handleStun.Count == 0)
                return false;
            return handleStun[handleStun.Count - 1].activity == a;
        }

        /// <summary>
        /// Ties a stun handler to its activity and brain, so the Stunned event can be routed to the
        /// innermost registered activity.
        /// </summary>
        public class StunHandler : IValidatableObject, IValidatableObjectExplicit
        {
            public Activity activity;
            public Brain brain;
            /// <summary>
            /// Returns null, meaning no instruction, unless this handler is on top. Otherwise it
            /// makes the activity wait on the Stunned component, which is added if missing, with
            /// BrainAbortAction.Abort.
            /// </summary>
            public BrainInstruction PushStunIfCurrentHandler()
            {
                if (!brain.IsStunHandler(activity))
                    return null;

                return activity.Wait(brain.Entity.CmpOrAdd<Stunned>(), BrainAbortAction.Abort);

            }

            /// <summary>
            /// A handler counts as valid exactly as long as its activity does.
            /// </summary>
            public bool IsValidExplicit()
            {
                return activity.IsValid();
            }
        }
        /// <summary>
        /// Persisted stack of stun handlers. While it is non-empty, GetBestActivity does not pick
        /// Stunned itself, because the handlers push it from inside their activities.
        /// </summary>
        [Persist]
        [Hidden]
        List<StunHandler> handleStun = new List<StunHandler>();

        /// <summary>
        /// The default value, with a null Activity, means that no activity should run. Callers turn
        /// that into BrainDead or leave the current work running.
        /// </summary>
        private struct ActivityAndParam
        {
            public Activity Activity;
            public object Param;
            public override string ToString()
            {
                return Activity == null ? "<null>" : Activity.ToString();
            }
            public ActivityAndParam(Activity a)
            {
                Activity = a;
                Param = null;
            }
            public ActivityAndParam(Activity a, object param)
            {
                Activity = a;
                Param = param;
            }
        }

        /// <summary>
        /// Goes through checks in a fixed order and returns at the first match. Moving a check
        /// changes which state wins; for example, death is tested before stun and orders, so a dead
        /// unit with no orders gets its DiedActivity or nothing.
        /// </summary>
        private ActivityAndParam GetBestActivity()
        {
            // CheckControllable is called before hasOrders reads IsControllable, so that flag is
            // refreshed first.
            RtsControlledActivity tmpRtsControlledActivity = Entity.Cmp<RtsControlledActivity>();
            if (tmpRtsControlledActivity != null)
                tmpRtsControlledActivity.CheckControllable();

            MonsterTraining mt = Entity.Cmp<MonsterTraining>();
            if (mt != null)
            {
                if (mt.isInStasis)
                    return new ActivityAndParam(Entity.Cmp<ThinkBrainBase>());
            }

            EvilHandPickup ehp = Entity.Cmp<EvilHandPickup>();
            if (ehp != null && ehp.Carried)
                return new ActivityAndParam(Entity.CmpOrAdd<EvilHandCarriedBrain>());
            
            var puppet = Entity.Cmp<Puppet>();
            // Puppet orders count here only when there is no RTS control component or it is not
            // controllable.
            bool hasOrders = puppet != null && puppet.HasOrders && (tmpRtsControlledActivity == null || !tmpRtsControlledActivity.IsControllable);


            // <Server.Combat> implements IValidatableObject explicitly, so we can't rely on it being true on dead combatants
            Combat combat = Entity.Combat;
            if (combat != null && !combat.Alive)
            {
                // A dead unit keeps following orders only if it has them and the puppet is set to
                // execute orders when dead. Otherwise it falls through to the died activity.
                if (!hasOrders || !puppet.ExecuteOrdersWhenDead)
                {
                    if (DiedActivity != null)
                        return new ActivityAndParam((Activity)Entity.Cmp(DiedActivity), DiedActivityParam);
                    return new ActivityAndParam();    //that's all folks
                }
            }

            OwnerEn owner = Entity.Owner;
            GettingSlapped mySlapper = Entity.Cmp<GettingSlapped>();
            // A second slap takes over only for units with a human owner.
            if (mySlapper != null && mySlapper.IsSlappedTwice && owner.IsHuman())
                return new ActivityAndParam(mySlapper);
            
            // even dead things can get stunned
            if (handleStun.Count == 0 && combat != null && combat.Stunned)
                return new ActivityAndParam(Entity.CmpOrAdd<Stunned>());

            if (hasOrders)
                return new ActivityAndParam(Entity.Puppet);

            // A charmed unit returns to its position instead of following its own start activity.
            if (Combat.IsCharmed(Entity))
            {
                return new ActivityAndParam(Entity.CmpOrAdd<IdleReturnToPositionNoStart>());
            }

            Gimmick gimmick = Entity.Cmp<Gimmick>();
            if (gimmick != null)
            {
                // Holograms and deactivated gimmicks run nothing at all.
                if (gimmick.IsHologram || gimmick.Deactivated)
                    return new ActivityAndParam();
            }

            FightAlerted fightAlert = Entity.Cmp<FightAlerted>();
            if (fightAlert != null && fightAlert.ShouldRun)
            {
                return new ActivityAndParam(fightAlert); 
                //several activities can act as fight alerted. they just forward to the actual one defined on the unit.
            }
            
            if (StartActivity != null)
            {
                Assert(Entity.Has(StartActivity), "Trying to start an activity {0} which is not part of entity {1}", StartActivity.Name, Entity);
                return new ActivityAndParam((Activity)Entity.Cmp(StartActivity), StartActivityParam);
            }

            CanBeRallied ball = Entity.Cmp<CanBeRallied>();
            if (ball != null && ball.IsRallied)
            {
                CommonBrainData cbd = Entity.Cmp<CommonBrainData>();
                if(cbd == null || !cbd.IsStriking)
                return new ActivityAndParam(ball);
            }

            // Used when no StartActivity is set. It picks the highest-priority usable
            // IBrainStartActivity on the entity.
            Type tmpHighestPrioritizedActivity = FindHighestPrioritizedActivity<IBrainStartActivity>();
            if (tmpHighestPrioritizedActivity != null)
            {
                return new ActivityAndParam((Activity)Entity.Cmp(tmpHighestPrioritizedActivity));
            }

            // For a unit that has a region and an owner that is neither Invalid nor AI: outside
            // its home region, or with orders that the earlier hasOrders check filtered out
            // because RTS control was controllable, the RTS activity runs. In the home region
            // ThinkBrainBase runs, and otherwise guards go back to guarding.
            if (owner != OwnerEn.Invalid && !owner.IsAI() && Entity.Region != null)
            {
                if (Entity.Region != Region.GetHomeRegion(Entity.Owner) || (puppet != null &&  puppet.HasOrders))
                {
                    if (tmpRtsControlledActivity != null)
                        return new ActivityAndParam(tmpRtsControlledActivity);
                }

                if (Entity.Region == Region.GetHomeRegion(Entity.Owner))
                {
                    ThinkBrainBase tbb = Entity.Cmp<ThinkBrainBase>();
                    if (tbb != null)
                        return new ActivityAndParam(tbb);
                }

                if (Entity.Has<Guard>())
                    return new ActivityAndParam(Entity.CmpOrAdd<GuardPosition>()); //if no other activity yet -> go back into guarding
            }
            // AI-owned units with a region and combat go back to idling at their position.
            if (owner.IsAI() && Entity.Region != null && Entity.Combat != null)
            {
                return new ActivityAndParam(Entity.CmpOrAdd<IdleReturnToPositionNoStart>());
            }

            return new ActivityAndParam();    //that's all folks
        }

        /// <summary>
        /// Only a newly created brain builds its impl and registers its events. A loaded brain
        /// keeps the persisted impl and must not register the same handlers a second time.
        /// </summary>
        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);

            _entity = Entity;
            if (isNewCreated)
            {
                if (DiedActivity == null)
                    DiedActivity = FindHighestPrioritizedActivity<IBrainDiedActivity>();

                impl = new BrainImpl();
                impl.Init(this, new AITimer());

                var combat = (this.Entity != null) ? this.Entity.Cmp<Combat>() : null;
                if (combat != null)
                {
                    // Death, revival and buff-driven owner changes can each change the choice in
                    // GetBestActivity, so each of them asks CheckBrain to look again.
                    combat.Died.Register0(CheckBrain);
                    combat.Revived.Register0(CheckBrain);
                    combat.OwnerChangedByBuff.Register0(CheckBrain);
                }

                var brain = this;
                brain.Entity.OnOwnerChanged.Register0(brain.CheckBrain);

                // Only entities with a location and RTS control react to region changes, because
                // the choice between RTS and home-region activities depends on the region.
                if (Entity.Location != null && Entity.Has<RtsControlledActivity>())
                {//rts activity decides if(*region changes*) back to autonomous
                    Entity.OnRegionChanged.Register0(CheckBrain);
                }
            }
        }


        /// <summary>
        /// Thoughts are created here rather than in OnEndCreate, and they are stored in persisted
        /// fields.
        /// </summary>
        public override void OnPush()
        {
            setNewBrainThought = Thought.WhenTriggered("SetNewBrain").Do(BrainWashBecauseCheckBrain);
            forceNewBrainThought = Thought.WhenTriggered("ForceNewBrain").DoBrainWash();
        }

        /// <summary>
        /// Handler of the SetNewBrain thought. It applies a pending owner change, then returns null
        /// to keep things as they are if the best activity is already running. Otherwise it returns
        /// BrainDead when there is nothing to run, or a start instruction.
        /// </summary>
        private BrainInstruction BrainWashBecauseCheckBrain()
        {
            HandleUpcomingOwner();

            ActivityAndParam act = GetBestActivity();
            if(act.Activity != null && act.Activity.Running)
            {
                return null;
            }
            if (act.Activity == null)
            {
                return BrainDead();
            }
            return BrainInstruction.Start(act.Activity, act.Param, BrainAbortAction.Continue); 
        }

        /// <summary>
        /// Returns the type, not the instance, of the component of type T with the highest
        /// priority, or null if there is none. Start activities that can be deactivated and
        /// currently refuse to be used as a start activity are skipped. Because the comparison is
        /// strict, the first of several equal priorities wins; for example, priorities 2, 5, 5 pick
        /// the first 5.
        /// </summary>
        private Type FindHighestPrioritizedActivity<T>() where T : IActivityPriorized
        {
            int bestPrio = Int32.MinValue;
            Type re = null;
            foreach (T pri in Entity.CmpList<T>())
            {
                var startActivity = pri as IBrainStartActivity;
                if (startActivity != null)
                {
                    if (startActivity is IBrainStartActivityDeactivatable)
                    {
                        if (!((IBrainStartActivityDeactivatable)startActivity).CanBeUsedAsStartActivity)
                            continue;
                    }
                }
                if (pri.ActivityPriority > bestPrio)
                {
                    bestPrio = pri.ActivityPriority;
                    re = pri.GetType();
                }
            }
            return re;

        }

        /// <summary>
        /// While the entity is carried by its pickup, the pending owner is discarded instead of
        /// applied, because the field is cleared either way.
        /// </summary>
        void HandleUpcomingOwner()
        {
            if (upcomingOwner != OwnerEn.Invalid)
            {
                if (Entity.Pickup == null || !Entity.Pickup.Carried)
                    Entity.Owner = upcomingOwner;
                upcomingOwner = OwnerEn.Invalid;
            }
        }

        /// <summary>
        /// Does nothing for an invalid entity or a brain that is not running. Switching is also
        /// skipped when the best activity already runs, or when nothing is chosen while something
        /// is still performing. Any other result is deferred to the SetNewBrain thought.
        /// </summary>
        public void CheckBrain()
        {
            if (!Entity.IsValid() || !Running)
                return;

            var ac = GetBestActivity();
            if(ac.Activity != null && ac.Activity.Running)
            {
                return;
            }
            //new detection for interruption but letting run out the current thing if complete
            if(ac.Activity == null && Performing)
            {
                return;
            }

            //only check new brain next tick. this allows serverfunctions (planebox.spell.moveunitsdown etc) to interfere with the brain properly.
            setNewBrainThought.TriggerIfNotTriggered();
        }

        /// <summary>
        /// Unlike CheckBrain this makes no comparison first; it always triggers the brain-wash
        /// thought.
        /// </summary>
        public void ForceResetBrain()
        {
            forceNewBrainThought.TriggerIfNotTriggered();
        }

        public ITimer Timer
        {
            get
            {
                return impl.timer;
            }
        }

        public void SetNewBrain(IActivity activity, object param)
        {
            impl.SetNewBrain(activity, param);
        }

        public override void Dispose()
        {
            impl.Dispose();
        }


        /// <summary>
        /// Gives the brain its own creation priority among the entity's components.
        /// </summary>
        public ComponentCreationPriority ConstructionPriority { get { return ComponentCreationPriority.Brain; } }

        public override string ToString()
        {
            return _entity == null ? "<null>.Brain" : _entity.ToString() + ".Brain";
        }


        /// <summary>
        /// The stack is created on the first push. A push both raises OnActivityChanged and marks
        /// the info dirty, while PopActivityInfo only marks it dirty.
        /// </summary>
        public void PushActivityInfo(ActivityInfo i)
        {
            if (activityInfoStack == null)
                activityInfoStack = new Stack<ActivityInfo>();
            activityInfoStack.Push(i);
            OnActivityChanged.Raise(Entity, activityInfo);
            Dirty_Brain.ActivityInfo(this, activityInfo);
        }
        public void PopActivityInfo()
        {
            // Each pop must match an earlier push. Stack.Pop on an empty stack throws
            // InvalidOperationException.
            activityInfoStack.Pop();
            Dirty_Brain.ActivityInfo(this, activityInfo);
        }
        /// <summary>
        /// Can only be called on server
        /// </summary>
        public void RefreshLatestActivityInfo()
        {
            // Walks impl.currentActivities from the last entry backwards and swaps the top info
            // entry for the info of the first IBrainDescription it finds. If none is found the
            // stack stays unchanged.
            if (activityInfoStack.Count == 0)
                return;
            for (int i = impl.currentActivities.Count - 1; i >= 0; --i)
            {
                var a = impl.currentActivities[i];
                var aInfo = a as IBrainDescription;
                if(aInfo == null)
                    continue;
                activityInfoStack.Pop();
                activityInfoStack.Push(aInfo.ActivityInfo);
                Dirty_Brain.ActivityInfo(this, activityInfo);
                return;
            }
        }

        /// <summary>
        /// Works in two passes: every brain is reset and its event removed while BeforeSave is
        /// true, and only then is every impl initialised again with a new timer. Brains whose
        /// entity has a ScriptActivity are skipped in both passes.
        /// </summary>
        public static void TestResetAll()
        {
            GameLogicServer.BeforeSave = true;
            foreach (var brain in World.CmpList<Brain>())
            {
                if (brain.Entity.Has<ScriptActivity>())
                    continue;
                
                brain.impl.ResetBrain();
                if (!brain.impl.mainActivityEventDisabled)
                    brain.impl.RemoveEvent(); 
            }
            GameLogicServer.BeforeSave = false;
            foreach (var brain in World.CmpList<Brain>())
            {
                if (brain.Entity.Has<ScriptActivity>())
                    continue;
                brain.impl.Init(brain, new AITimer());
            }
        }

        /// <summary>
        /// Does the same reset as the first pass of TestResetAll, for this brain only, so that the
        /// impl is saved without running state.
        /// </summary>
        public void OnBeforeSave()
        {
            if (Entity.Has<ScriptActivity>())
                return;
            impl.ResetBrain();
            if (!impl.mainActivityEventDisabled)
                impl.RemoveEvent();
        }

        /// <summary>
        /// After a save the impl restarts at once. After a load the restart waits until the next AI
        /// frame, when the other loaded components are in place.
        /// </summary>
        public void OnAfterSaveOrLoad(bool isAfterSave)
        {
            if (Entity.Has<ScriptActivity>())
                return;
            _entity = Entity;   //this is here to handle any entity IDs changes when cloning etc.

            if(isAfterSave)
            {
                RestartAfterLoad();
            }
            else
            {
                AI.Updater.AddNextFrame(RestartAfterLoad);
            }
        }
        void RestartAfterLoad()
        {
            impl.Restart();
        }
    }

}
