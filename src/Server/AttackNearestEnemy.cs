/*
 * Fight-aware brain activities for moving units. AttackNearestEnemy scans Combat components for
 * the closest attackable, reachable target in its own region and moves toward it, or walks back to
 * a guard point when it has drifted too far. IdleReturnToPosition remembers where it was pushed,
 * leaves every fight once it is pulled beyond the extended aggro range, and walks home.
 * MoveToPositionBrain walks to a persisted target while holding a flow field claimed for that
 * goal. ChaseTargetOrMoveToPositionBrain follows the nearest living unit of a configured type, or
 * moves to a fixed position while polling every three seconds for such a unit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server {
    public class AttackNearestEnemy : ActivityFightAware, IEnemyPlayerActivity, IActivityPerform, IActivityPriorized, IBrainStartActivity {
        /// <summary>
        /// When this equals SinglePlayer every Combat in the world is searched; any other value
        /// limits the search to that owner's Combat components.
        /// </summary>
        [Persist] OwnerEn attackThisPlayer;

        [Persist]
        bool shouldReturnToGuardPosition;
        /// <summary>
        /// A zero guard point is replaced in OnPush by the unit's position at that moment, and
        /// Perform never returns to a zero guard point.
        /// </summary>
        [Persist]
        [HiddenIf("ShouldReturnToGuardPosition", "False")]
        [Description("Use the spawn position if left at 0,0")]
        Pos guardPoint = Pos.Zero;
        [Description("Maximum range this unit looks for things to attack. 0 means 'infinite'.")]
        [Persist] float maximumSearchRadius;
        /// <summary>
        /// Overwritten on every scan by HasNearestEnemy; null when no candidate passes
        /// CanUseAsTarget.
        /// </summary>
        [Persist, Hidden] Combat nearestEnemy;

        public AttackNearestEnemy() {
        }

        public void SetEnemyPlayer(OwnerEn enemy) {
            attackThisPlayer = enemy;
        }

        public override void OnPush() {
            base.OnPush();

            if (shouldReturnToGuardPosition && guardPoint == Pos.Zero) {
                guardPoint = Entity.Location.Position;
            }
        }

        public BrainInstruction Perform() {
            // The result is read through nearestEnemy rather than through the return value, so
            // this call must come before the null test.
            HasNearestEnemy();
            if (nearestEnemy != null) {
                return MoveIfPossible(nearestEnemy.Entity.Location.Position);
            }

            // shouldReturnToGuardPosition
            if (shouldReturnToGuardPosition && guardPoint != Pos.Zero) {
                // maximumSearchRadius also serves as the tolerance around the guard point, so a
                // unit still within its search radius of that point just waits.
                if (!Entity.Location.Position.InRange(guardPoint, maximumSearchRadius)) {
                    // While the unit walks home, the mover checks for an enemy every two seconds
                    // and stops the move as soon as one shows up.
                    Mover.Thought.Every(2f).When(HasNearestEnemy).Stop();

                    return MoveIfPossible(guardPoint);
                }
            }

            // With no enemy and no trip home needed, the unit waits three seconds before scanning
            // again.
            return Wait(3f);
        }

        private bool HasNearestEnemy()
        {
            IEnumerable<Combat> all =
                attackThisPlayer == OwnerEn.SinglePlayer ? World.CmpList<Combat>() : World.CmpList<Combat>(attackThisPlayer);
            nearestEnemy = BrainUtils.FindNearest(Entity, all.Where(CanUseAsTarget));
            return nearestEnemy != null;
        }

        /// <summary>
        /// Rejects non-threats, unattackable targets and targets in other regions first, then
        /// targets outside the search radius, and tests reachability last. Example: with a radius
        /// of 10, a target 12 away is dropped before reachability is checked.
        /// </summary>
        private bool CanUseAsTarget(Combat c) {
            if (c.NonThreat) {
                return false;
            }
            if (!Combat.CanAttack(c)) {
                return false;
            }
            if (c.Entity.Region != Entity.Region) {
                return false;
            }
            var myPos = Entity.Location.Position;
            var target = c.Entity.Location.Position;
            
            // A radius of zero or less skips the distance test, which gives the "infinite" range
            // named in the field description.
            if (maximumSearchRadius > 0)
            {
                if (!myPos.InRange(target, maximumSearchRadius))
                {
                    return false;
                }
            }
            if (!Entity.IsReachable(target)) {
                return false;
            }
            return true;
        }

        public int ActivityPriority {
            get {
                return 170;
            }
        }
    }

    [Description("Attack enemies in aggro-range and follow them a bit. When combat finishes, returns to the point it was before combat started (Starcraft 2 brain).")]
    public class IdleReturnToPosition : IdleReturnToPositionNoStart, IActivityPriorized, IBrainStartActivity {
        public int ActivityPriority {
            get { return 0; }
        }
    }

    /// <summary>
    /// Carries all the return-to-position behaviour without the start-activity and priority
    /// interfaces, which IdleReturnToPosition adds on top.
    /// </summary>
    [Hidden]
    public class IdleReturnToPositionNoStart : ActivityFightAwareMoveWhenHit, IActivityPerform {
        [Persist, Hidden]
        Pos point;

        public IdleReturnToPositionNoStart() {
        }

        public override void OnPush() {
            base.OnPush();
			// The home point is captured on every push, so it is wherever the unit stood when the
			// activity began, not its spawn point.
			point = Entity.Location.Position;
            Thought.Every(0.8f).When(TooFarFromPoint).Do(ReturnToPoint);
        }

        bool TooFarFromPoint() {
            var myPos = Entity.Location.Position;
            return !myPos.InRange(point, Combat.ExtendedAggroRange);
        }

        BrainInstruction ReturnToPoint() {
            // Turning fight start off before leaving all fights keeps the unit from re-engaging on
            // the way back; Perform turns it on again.
            Fight.AllowToStartFight = false;
            Combat.LeaveFightWithEveryone();
            return MoveIfPossible(point);
        }

        public BrainInstruction Perform() {
            Fight.AllowToStartFight = true;
            var currPos = Entity.Location.Position;
            // Once the unit is within 0.5 of its home point, the activity ends through BrainDead
            // instead of issuing another move.
            if (!currPos.InRange(point, 0.5f)) {
                return Move(point);
            }
            else
            {
                return this.BrainDead();
            }
        }
    }

    [Description("Try to reach a given point eventually. Attack enemies on the way.")]
    class MoveToPositionBrain : ActivityFightAware, IActivityPerform, IBrainStartActivityDeactivatable {
        /// <summary>
        /// The position to walk to. Duplicated from MoveActiveSkill.
        /// </summary>
        [Persist]
        public Pos TargetPosition;

        /// <summary>
        /// These cache fields are not serialized, so after a load cachedFlowField is null and the
        /// first Perform claims a new flow field.
        /// </summary>
        [NonSerialized] Pos cachedGoal;
        [NonSerialized] Region cachedRegion;
        [NonSerialized] FlowField cachedFlowField;

        public BrainInstruction Perform()
        {
            // With no target there is nothing to do: the flow field is released and the brain
            // re-checked, and CanBeUsedAsStartActivity reports false for a zero target.
            if (TargetPosition == Pos.Zero)
            {
                ReleaseFlowFieldCache();
                Entity.Brain.CheckBrain();
                return Wait(3.2f);
            }
            // A new flow field is claimed whenever the goal or the region has changed or none is
            // held; the old one is released first, so each claim is paired with one release.
            if (cachedGoal != TargetPosition || cachedRegion != Entity.Region || cachedFlowField == null)
            {
                ReleaseFlowFieldCache();
                cachedGoal = TargetPosition;
                cachedRegion = Entity.Region;
                cachedFlowField = FlowFieldManager.Instance.Claim(cachedGoal, ServerUtils.GetCostField(Entity), Entity, FlowFieldManager.Priority.PrepareMove);
            }
            
            if (!Entity.Location.Position.InRange(TargetPosition, 0.5f))
            {
                return Move(TargetPosition);
            }
            else
            {
                return Wait(3.2f);
            }
        }

        void ReleaseFlowFieldCache()
        {
            if (cachedFlowField != null)
            {
                FlowFieldManager.Instance.Release(cachedFlowField, Entity);
                cachedFlowField = null;
            }
        }

        public override void OnPop() {
            base.OnPop();
            // The flow field is released on pop only when no target is set; with a target still
            // pending, the claim stays cached for the next Perform.
            if (TargetPosition == Pos.Zero) {
                ReleaseFlowFieldCache();
            }
        }

        public int ActivityPriority {
            get {
                return 210;
            }
        }

        /// <summary>
        /// Usable only with a nonzero target more than 0.5 away, a mover that is not immobilized,
        /// and a reachable target.
        /// </summary>
        public bool CanBeUsedAsStartActivity {
            get {
                if (TargetPosition == Pos.Zero) return false;
                if (Entity.Location.location.Position.InRange(TargetPosition, 0.5f)) return false;
                if (Mover == null || Mover.Immobilized) return false;
                return Entity.IsReachable(TargetPosition);
            }
        }
    }

    class ChaseTargetOrMoveToPositionBrain : ActivityFightAware, IActivityPerform, IActivityPriorized, IBrainStartActivity {
        /// <summary>
        /// The position to walk to. Duplicated from MoveActiveSkill.
        /// </summary>
        [Persist]
        private Pos targetPosition;

        [Description("If a unit with this type is found, follow it instead of reaching the TargetPosition")]
        [UnitType, Persist]
        string chaseUnitType;
        
        [Persist, Hidden]
        private Mover.MovementData targetPositionData;

        [Hidden, Persist]
        private Follower.MovementData chaseUnitTypeData;

        public ChaseTargetOrMoveToPositionBrain() { }

        public int ActivityPriority {
            get {
                return 211;
            }
        }

        public BrainInstruction Perform() {
            // Non-null data means a wait issued by the previous Perform has ended, because the
            // move finished or the followed unit died. Both are cleared and the decision is
            // delayed three seconds.
            if (chaseUnitTypeData != null || targetPositionData != null) {
                chaseUnitTypeData = null;
                targetPositionData = null;

                // Re-evaluate suitability of the MoveToPositionBrain in 3.0 seconds
                return Wait(3.0f);
            }

            var target = FindChaseTarget();
            if (target != null) {
                targetPositionData = null;
                // A found target replaces the position move with following; the follow stops when
                // the target's Combat raises Died.
                chaseUnitTypeData = new Follower.MovementData(target, 2.0f);
                if (target.Entity.Combat != null) {
                    Follower.Thought.WhenEvent<Combat.DiedFn, Combat, Combat>(target.Entity.Combat.Died).Stop();
                }
                return Wait(Follower, chaseUnitTypeData);
            }

            targetPositionData = Mover.MovementData.Move(targetPosition);

            // Poll for a chase-target periodically.
            // Note: This thought will be deleted whenever the MoveToPositionBrain is being re-evaluated
            Mover.Thought.Every(3.0f).When(AnyChaseTarget).Stop();

            return Wait(Mover, targetPositionData);
        }

        /// <summary>
        /// Clearing both movement data here makes the next Perform skip the three-second pause and
        /// start chasing at once.
        /// </summary>
        private bool AnyChaseTarget() {
            if (FindChaseTarget() != null) {
                chaseUnitTypeData = null;
                targetPositionData = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks the unit with the smallest squared distance among living units of the configured
        /// type in this unit's region. Example: candidates at squared distances 25 and 9 give the
        /// one at 9; with no match it returns null. The region is looked up only after the first
        /// type match.
        /// </summary>
        private Location FindChaseTarget() {
            var cmpList = World.CmpList<UnitType>();
            var minimumDistanceSq = float.MaxValue;
            Region myRegion = null;
            Location target = null;

            foreach (var c in cmpList) {
                // Matches units of the type in this unit's region. Distances are squared only to
                // compare them.
                if (!UnitType.HasType(c.Entity, chaseUnitType)) continue;

                if (myRegion == null) {
                    myRegion = Entity.Region;
                }

                if (c.Entity.Region != myRegion) continue;

                if (!Combat.IsAlive(c.Entity)) continue;

                var location = c.Entity.Location;
                var distanceSq = Entity.Location.Position.DistanceSq(location.Position);
                if (distanceSq < minimumDistanceSq) {
                    minimumDistanceSq = distanceSq;
                    target = location;
                }
            }

            return target;
        }
    }
}
