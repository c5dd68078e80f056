/*
 * Keeps a queue of orders, each an activity plus its parameter, and hands them one at a time to
 * the brain through Perform, which runs whenever the "NextOrder" thought is triggered. SetOrder
 * turns an OrderType into the matching activity component, and SetOrderActivity either appends
 * that order to the queue or replaces every order with it. The order being performed sits in
 * runningOrder, apart from the queue, and is put back at the front of the queue when the puppet is
 * popped before a save. The other classes are the activities these orders run: moving, moving
 * while ready to fight, following, playing an animation and attacking.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// A component that takes a list of orders bundled together as an order and performs them sequentially.
    /// It also clears these orders when the unit is supposed to be doing something else
    /// </summary>
    [RequireValidOwner]
    [Hidden]
    public class Puppet : Activity, IActivityPerform
    {
        /// <summary>
        /// Pending orders only. Perform moves the head of the queue into runningOrder, which is why
        /// HasOrders checks both.
        /// </summary>
        [Persist][Hidden] private Queue<Order> orders = new Queue<Order>();

        /// <summary>
        /// When false, OnEndCreate registers ClearOrders on the Combat Died event, so a dead unit's
        /// orders are cleared.
        /// </summary>
        [Hidden][Persist][Constant] public bool ExecuteOrdersWhenDead = false;
        /// <summary>
        /// Created in OnPush and set to null in OnPop, so every trigger call is null-checked.
        /// Triggering it makes Perform run again and pick up the new head of the queue, or stop if
        /// the queue is empty.
        /// </summary>
        [Hidden][Persist] private Thought nextOrder = null;
        /// <summary>
        /// A default Order (Activity null, so Valid is false) means that nothing is running.
        /// </summary>
        [Hidden][Persist] private Order runningOrder;

        /// <summary>
        /// Each access builds a new registrar for the event named by the string.
        /// </summary>
        public EventRegistrar OnOrdersCleared { get { return new EventRegistrar(this, "OnOrdersCleared"); } }
        public EventRegistrar OnNewOrder { get { return new EventRegistrar(this, "OnNewOrder"); } }

        #region Order struct

        /// <summary>
        /// Valid looks only at Activity, so a default-constructed Order serves as the "no order"
        /// value.
        /// </summary>
        public struct Order
        {
            public Activity Activity;
            public object Param;
            public bool BlockUserInput;
            public bool IsScript;

            public bool Valid { get { return Activity != null; } }
        }
        #endregion

        #region Events

        public override void OnPush()
        {
            base.OnPush();
            nextOrder = Thought.
                WhenTriggered("NextOrder").
                Do(Perform);
        }

        public override void OnPop()
        {
            base.OnPop();
            nextOrder = null;
            // Only when the pop happens for a save while the puppet belongs to a brain. The
            // running order then goes back to the front, so it is performed first again. For
            // example, running A with B and C queued gives the queue A, B, C.
            if (CurrentBrain != null && GameLogicServer.BeforeSave && runningOrder.Activity != null)
                orders = new Queue<Order>(new[] { runningOrder }.Concat(orders));
            runningOrder = new Order();
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            // Registered only when isNewCreated is true, and only if the entity has Combat.
            if (isNewCreated && !ExecuteOrdersWhenDead && Entity.Combat != null)
                Entity.Combat.Died.Register0(ClearOrders);//Reset orders when dead (even if not in active brain element)
        }
        #endregion

        #region Properties

        public bool HasOrders
        {
            // Stays true while an order runs even after the queue has been emptied.
            get { return orders.Count > 0 || runningOrder.Valid; }
        }

        /// <summary>
        /// Returns true if there are orders waiting to be performed in the future, but not the current one.
        /// </summary>
        public bool HasAdditionalOrders
        {
            get { return orders.Count > 0; }
        }
        #endregion

        #region Interface

        /// <summary>
        /// Keeps queued script orders in their order and drops every other one. Once anything needs
        /// clearing, the running order is dropped too, even if it is a script order.
        /// </summary>
        public void ClearOrdersNonScript()
        {
            // Nothing to clear when every queued order and any running order is a script order
            // (this includes an empty queue), so the events and brain check are skipped.
            if (orders.All(o => o.IsScript) && (!runningOrder.Valid || runningOrder.IsScript))
                return;
            orders = new Queue<Order>(orders.Where(o => o.IsScript));
            if (nextOrder != null)
                nextOrder.TriggerIfNotTriggered();
            OnOrdersCleared.Raise();
            if (Entity.Brain != null)
                Entity.Brain.CheckBrain();
            runningOrder = new Order();
        }
        public void ClearOrders()
        {
            // Goes through the Stop branch. Because the type is not Hold, this also resets
            // RtsDefend.Hold to false.
            SetOrder(OrderType.Stop, Pos.Zero, null, false, false, false);
        }

        public void SetOrder(OrderType type, Pos targetPosition, Entity targetUnit, bool queue, bool blockUserInput, bool isScriptOrder)
        {
            // Set on every call, so any order other than Hold releases a hold.
            var defend = Entity.Cmp<RtsDefend>();
            if (defend != null)
                defend.Hold = type == OrderType.Hold;
            switch (type)
            {
                case OrderType.Stop:
                case OrderType.Hold:
                    // Stop and Hold clear orders the same way. They differ only in the Hold flag
                    // set above.
                    orders.Clear();
                    runningOrder = new Order();

                    if (nextOrder != null)
                        nextOrder.TriggerIfNotTriggered();
                    OnOrdersCleared.Raise();
                    if (Entity.Brain != null)
                        Entity.Brain.CheckBrain();
                    break;
                // Each activity is fetched or added as a component on this entity, so repeated
                // orders reuse one instance. Follow, Attack and Interact read targetUnit without a
                // null check, so callers must pass a unit.
                case OrderType.Move:
                    SetOrderActivity(Entity.CmpOrAdd<PuppetMove>(), targetPosition, queue, blockUserInput, isScriptOrder);
                    break;
                case OrderType.MoveAttack:
                    SetOrderActivity(Entity.CmpOrAdd<PuppetMoveAttack>(), targetPosition, queue, blockUserInput, isScriptOrder);
                    break;
                case OrderType.Follow:
                    SetOrderActivity(Entity.CmpOrAdd<PuppetFollow>(), targetUnit.Location, queue, blockUserInput, isScriptOrder);
                    break;
                case OrderType.Attack:
                    SetOrderActivity(Entity.CmpOrAdd<PuppetAttack>(), targetUnit.Combat, queue, blockUserInput, isScriptOrder);
                    break;
                case OrderType.Interact:
                    SetOrderActivity(Entity.CmpOrAdd<Interactor>(), targetUnit.Interactable, queue, blockUserInput, isScriptOrder);
                    break;
            }
        }

        public void SetOrderActivity(Activity activity, object param, bool queue = false, bool blockUserInput = false, bool isScriptOrder = false)
        {
            // An invalid activity is asserted and then ignored, leaving the queue, the running
            // order and the events untouched.
            Assert(activity.IsValid(), "Trying to give an invalid order '{0}'. Tell Dana.", activity);
            if (!activity.IsValid())
                return;
            var newOrder = new Order
            {
                Activity = activity,
                Param = param,
                BlockUserInput = blockUserInput,
                IsScript = isScriptOrder,
            };
            // Queued orders wait behind the running order. Unqueued orders discard everything,
            // including the running order, and trigger nextOrder so that Perform dequeues the new
            // order.
            if (queue)
            {
                orders.Enqueue(newOrder);
            }
            else
            {
                orders.Clear();
                runningOrder = new Order();
                orders.Enqueue(newOrder);
                if (nextOrder != null)
                    nextOrder.TriggerIfNotTriggered();
                // Raised even though the queue now holds the new order.
                OnOrdersCleared.Raise();
            }
            // Both paths end with a brain check and OnNewOrder, which RtsControlledActivity
            // listens to.
            if (Entity.Brain != null)
                Entity.Brain.CheckBrain();
            OnNewOrder.Raise();
        }
        #endregion

        #region Performing

        public BrainInstruction Perform()
        {
            // An empty queue ends the puppet activity. The running order is not reset here.
            if (orders.Count == 0)
                return Stop();

            runningOrder = orders.Dequeue();

            Log("next puppet order: {0} with {1}", runningOrder.Activity, runningOrder.Param);

            // Each blocking order adds one count to the RtsControlledActivity block and removes it
            // when its activity's thought finishes, so the increments and decrements stay paired.
            if (runningOrder.BlockUserInput)
            {
                var rts = Entity.Cmp<RtsControlledActivity>();
                if (rts != null)
                {
                    rts.BlockUserInput.Increment();
                    runningOrder.Activity.Thought.WhenFinished().Do(DecrementBlockUserInput);
                }
            }

            Assert(runningOrder.Activity != null, "Null-Activity in puppet orders. Skipping {0}", runningOrder);
            // An order with no activity is skipped by recursing to the next one, which ends with
            // Stop once the queue is empty.
            if (runningOrder.Activity == null)
                return Perform();

            // Continue is passed as the abort action for the started activity.
            return BrainInstruction.Start(runningOrder.Activity, runningOrder.Param, BrainAbortAction.Continue);
        }

        private BrainInstruction DecrementBlockUserInput()
        {
            Entity.Cmp<RtsControlledActivity>().BlockUserInput.Decrement();
            // Returns null, meaning no further brain instruction.
            return null;
        }

        #endregion
    }

    #region Move, MoveAttack, Follow, AnimationActivity, Attack

    [AutoAddComponent(typeof(Mover))]
    public class PuppetMove : Activity, IActivityPerformAll, IActivityData<Pos>, IActivityData<Mover.MovementData>
    {
        [Hidden] [Persist] private Mover.MovementData movementData;

        #region IActivity
        public override void OnPush()
        {
            base.OnPush();
            Entity.Brain.AddStunHandler(this);
            // Accepts either a bare Pos, which is wrapped as a target, or ready MovementData. Any
            // other parameter leaves movementData as it was.
            if (BrainData.Parameter is Pos)
                movementData = new Mover.MovementData { Target = new PosHead((Pos)BrainData.Parameter) };
            else if (BrainData.Parameter is Mover.MovementData)
                movementData = (Mover.MovementData)BrainData.Parameter;
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            // Without movement data the activity ends at once.
            if (movementData == null)
                yield break;
            // Keeps asking Mover until the status is Success, pausing 1 between failed attempts.
            while (movementData.Status != Mover.Status.Success)
            {
                yield return Wait(Mover, movementData, BrainAbortAction.Abort);
                if (movementData.Status != Mover.Status.Success)
                    yield return Wait(1);
            }
        }

        public override void OnPop()
        {
            base.OnPop();
            // Leaving the activity also leaves every fight the unit was in.
            if (Combat != null)
                Combat.LeaveFightWithEveryone();
            Entity.Brain.RemoveStunHandler(this);
        }
        #endregion
    }

    public class PuppetMoveAttack : PuppetMove, IActivityPerformAll
    {
        #region IActivity
        public override void OnPush()
        {
            base.OnPush();
            // The fight transition lasts only as long as this move and is removed in OnPop.
            Fight.InstallFightTransition(this, false);
        }

        public override void OnPop()
        {
            base.OnPop();
            Fight.UninstallFightTransition();
        }
        #endregion
    }

    [AutoAddComponent(typeof(Follower))]
    public class PuppetFollow : ActivityData<Location>, IActivityPerform
    {
        public override void OnPush()
        {
            base.OnPush();
            Fight.InstallFightTransition(this, false);
            Entity.Brain.AddStunHandler(this);
        }

        #region IActivityPerform Members

        public BrainInstruction Perform()
        {
            // The follow distance is the sum of both circle-sensor radii, counting 1 for an entity
            // without one. For example, radii 2 and 3 give 5, and the follower idles while within
            // 7.5.
            var distance = 0f;
            var stimulus = CurrentBrain.Entity.Cmp<PhxStimulus>();
            if (stimulus != null && stimulus.Sensor is PhxCircleSensor)
                distance += ((PhxCircleSensor)stimulus.Sensor).Radius;
            else
                distance += 1;
            stimulus = Data.Entity.Cmp<PhxStimulus>();
            if (stimulus != null && stimulus.Sensor is PhxCircleSensor)
                distance += ((PhxCircleSensor)stimulus.Sensor).Radius;
            else
                distance += 1;
            var checkDistance = distance * 1.5f;
            // Already close enough, so it waits and checks again instead of moving.
            if (Data.Position.InRange(Entity.Location.Position, checkDistance))
                return Wait(1.3f); //about 2 server ticks
            return Wait(Follower, new Follower.MovementData(Data, distance));
        }

        #endregion

        public override void OnPop()
        {
            base.OnPop();
            Fight.UninstallFightTransition();
            Entity.Brain.RemoveStunHandler(this);
        }
    }

    public class PuppetAnimation : ActivityData<PuppetAnimation.Info>
    {
        #region Info data structures
        public struct Info
        {
            public string AnimationName;
            public bool Once;
            public float Duration;
        }
        #endregion

        public override void OnPush()
        {
            base.OnPush();
            Entity.ServerAnimation.SetSpecialAnimation(Data.AnimationName, Data.Once);
            // A one-shot animation stops the activity after its clip length, or after 3 if the
            // length is unknown, zero or infinite. Otherwise a positive Duration sets the stop
            // time. With neither, the animation runs until the activity is popped.
            if (Data.Once)
            {
                var info = Entity.ServerAnimation.GetAnimationInfo("special", Data.AnimationName);
                var length = info.EffectiveLength;
                if (info.Clip == null || length == 0 || float.IsInfinity(length))
                {
                    Warn("Do not know animation '{0}' or its length.", Data.AnimationName);
                    length = 3;
                }
                Thought.Every(length).Stop();
            }
            else if (Data.Duration > 0f)
                Thought.Every(Data.Duration).Stop();
        }

        public override void OnPop()
        {
            base.OnPop();
            // Clearing the special animation ends it even if the activity was popped early.
            Entity.ServerAnimation.SpecialAnimation = null;
        }
    }

    [Hidden]
    [Once]
    public class PuppetAttack : ActivityData<Combat>, IActivityPerform
    {
        #region Events

        /// <summary>
        /// Cached in OnEndCreate. Perform uses the cached fight, while OnPush and OnPop read
        /// Entity.Fight directly.
        /// </summary>
        [NonSerialized] private ServerAnimation controller;
        [NonSerialized] private FightActivity fight;

        public EventRegistrar<OnAttackFn,Combat> OnAttack { get { return new EventRegistrar<OnAttackFn, Combat>(this, "OnAttack"); } }

        public delegate void OnAttackFn(Combat defender);

        #endregion

        #region Variables

        /// <summary>
        /// Once true, TargetIsValid fails whenever the regions differ.
        /// </summary>
        [Hidden] [Persist] private bool everBeenInSameRegionAsTarget = false;

        #endregion

        #region Start/End

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            controller = Entity.Cmp<ServerAnimation>();
            fight = Entity.Fight;
        }

        public override void OnPush()
        {
            base.OnPush();
            // Both counters are raised before the null check, so OnPop's decrements still balance
            // when Data is null.
            Combat.WeaponDrawn.Increment();
            var fight = Entity.Fight;
            fight.Target = Data;
            fight.PreventTargetSwitch.Increment();

            if (Data == null)
                return;

            everBeenInSameRegionAsTarget = InSameRegionWithTarget();

            // The attack stops when the target dies, becomes unattackable (checked every 0.1), or
            // becomes invalid (checked every 1.2 and once after entering the fight).
            Thought.When(Data.IsDead).Stop();
            Thought.Every(0.1f).When(() => TargetIsUnattackable()).Stop();
            Thought.Every(1.2f).Unless(() => TargetIsValid()).Stop();

            Combat.EnterFightWith(Data);

            Thought.Unless(TargetIsValid).Stop();
        }

        private bool InSameRegionWithTarget()
        {
            return Entity.Region == Data.Entity.Region;
        }

        #endregion

        #region IActivityPerform Members

        public BrainInstruction Perform()
        {
            if (Data == null)
                return Abort();

            // Until the unit first shares a region with the target, it follows the target instead.
            // A follower thought checks every 2 and stops following once the regions match, and
            // Perform then attacks.
            if (!everBeenInSameRegionAsTarget)
            {
                everBeenInSameRegionAsTarget = InSameRegionWithTarget();
                if (!everBeenInSameRegionAsTarget)
                {
                    Follower.Thought.Every(2).When(InSameRegionWithTarget).Stop();
                    return Follow(Data.Entity.Location, 10);
                }
            }

            OnAttack.Raise(Data);
            // OnAttack handlers may clear the target, so it is checked again.
            if (Data == null)
                return Abort();


            var skill = fight.AttackSkill;
            if (skill == null)
                return Abort();

            var cooldownProvider = skill.Entity.Cmp<ISkillCooldownProvider>();

            var remainingCooldown = cooldownProvider == null ? 0 : cooldownProvider.CooldownRemaining;
            // Waits out any skill cooldown, then runs Perform again.
            if (remainingCooldown > 0)
                return Wait(remainingCooldown);

            var skillData = Skill.SkillData.FromTarget(Data.Entity);
            var context = skill.CouldPerform(skillData);
            // A valid context is the reason the skill cannot be performed; then this activity
            // stops rather than waiting on the skill.
            if (context.Valid)
                return Stop();
            // Otherwise the activity waits on the skill aimed at the target.
            return Wait(skill, skillData);
        }

        #endregion

        public override void OnPop()
        {
            base.OnPop();
            Combat.WeaponDrawn.Decrement();
            // Undoes the OnPush increments.
            Entity.Fight.PreventTargetSwitch.Decrement();
        }

        private bool TargetIsValid()
        {
            // Checks run in order: invalid target, lost shared region, then Combat.CanAttack. Each
            // failure is logged.
            if (!Data.IsValid())
            {
                Entity.Fight.DLog("Stop Attack because target is invalid");
                return false;
            }
            if (everBeenInSameRegionAsTarget && Entity.Region != Data.Entity.Region)
            {
                Entity.Fight.DLog("Stop Attack because target is not in same region anymore");
                return false;
            }
            var combat = Combat;
            if (!combat.CanAttack(Data))
            {
                Entity.Fight.DLog("Stop Attack because !Combat.CanAttack");
                return false;
            }
            return true;
        }

        private bool TargetIsUnattackable()
        {
            if (Data.IsInvisible || Data.Ignored)
                return true;
            float minRange = Entity.Fight.MinimumRange;
            // A minimum range of 0 or less disables the too-close test.
            if (minRange > 0)
                if (Entity.Location.Position.InRange(Data.Entity.Location.Position, minRange))
                    return true;
            return false;
        }

        private bool InCloseCombatWithTarget()
        {
            return Combat.InCloseCombatWith(Data);
        }

        private bool TargetInSightAndRange()
        {
            var range = Entity.Attack.EffectiveRange;
            // An effective range of 0 counts as always in sight and range.
            if (range == 0)
                return true;
            return FightActivity.TargetInSightAndRange(Entity, Data.Entity, range);
        }
    }
    #endregion
}
