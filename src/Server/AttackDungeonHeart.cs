/*
 * Brain activities that send units toward a player's dungeon heart. AttackDungeonHeart takes its
 * target player from the brain parameter or from SetEnemyPlayer. It then loops forever, moving to
 * that heart's attack spot whenever one exists and waiting two seconds between passes. The
 * deactivatable subclass cannot be used as a start activity until it is aggroed, either directly
 * or five seconds after an enemy entity is reported nearby, and it only switches on when the
 * attack spot is reachable. The helper class spreads one aggro to every member of a raid.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server {
    public class AttackDungeonHeart : ActivityFightAware, IEnemyPlayerActivity, IActivityPerformAll, IActivityPriorized, IBrainStartActivity, IActivityData<OwnerEn> {
        /// <summary>
        /// Starts as SinglePlayer and is replaced by a parameter in OnPush or by SetEnemyPlayer;
        /// the heart of whichever player is stored here is the one attacked.
        /// </summary>
        [Persist] OwnerEn attackThisPlayer = OwnerEn.SinglePlayer;

        public void SetEnemyPlayer(OwnerEn enemy) {
            attackThisPlayer = enemy;
        }

        public override void OnPush() {
            base.OnPush();

            // Only a brain parameter of type OwnerEn overrides the stored player; any other
            // parameter leaves the earlier value in place.
            if (BrainData.Parameter is OwnerEn) {
                attackThisPlayer = (OwnerEn)BrainData.Parameter;
            }
        }

        public Pos AttackSpot {
            get {
                var heart = DungeonHeart.GetInstance(attackThisPlayer);
                if (heart != null) return heart.AttackSpot;
                // Pos.Zero stands for "no heart found", and PerformAll and OnAggroed both test for
                // it before acting.
                return Pos.Zero;
            }
        }

        /// <summary>
        /// AttackSpot is read again on every pass, so a heart that appears or disappears is noticed
        /// within one two-second cycle; with no heart the loop only waits.
        /// </summary>
        public IEnumerable<BrainInstruction> PerformAll() {
            while (true) {
                var p = AttackSpot;
                if (p != Pos.Zero) {
                    yield return MoveIfPossible(p);
                }
                yield return Wait(2f);
            }
        }

        public int ActivityPriority {
            get {
                return 150;
            }
        }

    }

    public class ActivatableThroughDirectlyAggroedHelper {
        /// <summary>
        /// For a raid, every member shows the alarm bubble once and each of its
        /// IActivatableThroughDirectlyAggroed components is activated; without a RaidMember
        /// component only the given entity activates.
        /// </summary>
        internal static void OnAggroed(IActivatableThroughDirectlyAggroed entity) {
            var raidMember = entity.Entity.Cmp<RaidMember>();
            if (raidMember != null) {
                foreach (var member in raidMember.Members) {
                    RThoughtBubbleProvider.ShowBubbleOnce(member.Entity, "ui_bubble_alarm");
                    foreach (var activatableIf in member.Entity.CmpList<IActivatableThroughDirectlyAggroed>()) {
                        activatableIf.OnAggroed();
                    }
                }
            } else {
                entity.OnAggroed();
            }
        }
    }

    public class AttackDungeonHeartDeactivatable : AttackDungeonHeart, IActivatableThroughDirectlyAggroed, IBrainStartActivityDeactivatable {
        [Persist]
        bool isActive;

        [Persist]
        bool attackPlayerWhenDamaged;

        [Buffable]
        bool IsActive {
            get { return isActive; }
            // Setting the flag re-checks the brain immediately, so the new
            // CanBeUsedAsStartActivity value takes effect without waiting for the next evaluation.
            set {
                isActive = value;
                Entity.Brain.CheckBrain();
            }
        }

        public override void OnEndCreate(bool isNewCreated) {
            base.OnEndCreate(isNewCreated);

            // Both steps run only for freshly created entities: the brain is re-checked once the
            // lifetime has reached EndCreate, and the nearby-drop hook is registered only when
            // attackPlayerWhenDamaged is set and the entity has Combat.
            if (isNewCreated) {
                if (Entity.Lifetime >= Entity.LifetimeEn.EndCreate && Entity.Brain != null) {
                    Entity.Brain.CheckBrain();
                }

                if (attackPlayerWhenDamaged && Entity.Combat != null) {
                    Entity.CmpOrAdd<EvilInterestGenerator>().DecideEvilInterestFor.Register1(OnSomeoneDroppedNearby);
                }
            }
        }

        void OnSomeoneDroppedNearby(Entity entity) {
            // Defers the enemy check by five seconds and carries the reported entity along as the
            // timed event's cookie.
            var ev = AI.Updater.AddTimedEvent(CheckForAggro, 5.0f);
            ev.Cookie = entity;
        }

        void CheckForAggro(float timeLeft, Updater.TimedEvent timedEvent) {
            // Units that are already active skip the check, so repeated drops do not aggro them
            // again.
            if (IsActive) return;

            Entity entity = timedEvent.Cookie as Entity;
            if (!entity.IsValid() || entity.Combat == null) return;
            
            // possible fight has started, try it out
            if (Entity.Fight.IsEnemy(entity.Combat)) {
                ActivatableThroughDirectlyAggroedHelper.OnAggroed(this);
            }
        }

        public void OnAggroed() {
            var spot = AttackSpot;
            // Activation needs an existing heart whose spot is reachable; otherwise the unit stays
            // inactive and can be aggroed again later.
            if (spot != Pos.Zero && Entity.IsReachable(spot)) {
                IsActive = true;
                if (Entity.Brain != null) {
                    Entity.Brain.CheckBrain();
                }
            }
        }
        public bool CanBeUsedAsStartActivity {
            get {
                return IsActive;
            }
        }
    }
}
