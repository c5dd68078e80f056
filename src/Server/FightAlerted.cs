/*
 * Brain activity that moves a unit toward fight positions handed over by FightAlarmManager.
 * SetFightPositions stores the list and asks the brain to re-evaluate, and ShouldRun decides from
 * that list and the unit's state whether the activity may run. While pushed, the unit uses battle
 * speed with its weapon drawn.
 */
using System.Collections.Generic;
using Loca = Seltalia.Shared.Loca;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Activity to chase after the hero
    /// </summary>
    public class FightAlerted : ActivityFightAware, IActivityPerformAll, IBrainDescription
    {
        #region Public Properties

        public bool ShouldRun
        {
            get
            {
                // At least one position must be reachable by this unit; once the unit is fighting
                // it keeps its current running state instead of starting or stopping.
                if (fightPositions == null || fightPositions.Count(IsPositionReachable) == 0)
                    return false;

                var fight = Entity.Fight;
                if (fight.Running)
                    return Running;

                if (!fight.IsFightTransitionInstalled || !fight.AllowToStartFight)
                    return false;

                if (mover.Immobilized == true)
                    return false;

                var data = Entity.Cmp<CommonBrainData>();
                if (data != null && data.IsStriking)
                    return false;

                var healing = Entity.Cmp<HealingBrain>();
                if (healing != null && healing.Running)
                    return false;

                return true;
            }
        }

        #endregion

        #region Activity Methods

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);

            mover = Entity.Cmp<Mover>();
        }

        public override void OnPush()
        {
            base.OnPush();

            // These counters are raised here and lowered in OnPop, so every push must be matched
            // by a pop.
            mover.UseBattleSpeedFactor.Increment();

            Entity.Combat.WeaponDrawn.Increment();
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            yield return GoThere();
        }

        public override void OnPop()
        {
            base.OnPop();

            mover.UseBattleSpeedFactor.Decrement();

            Entity.Combat.WeaponDrawn.Decrement();

            // Clearing the positions makes ShouldRun false until the next alarm supplies a list.
            fightPositions = null;
        }

        #endregion

        #region Tasks

        private BrainInstruction GoThere()
        {
            var moveData = Seltalia.Server.Mover.MovementData.Move(fightPositions, 0);
            return Wait(Mover, moveData, BrainAbortAction.Abort);
        }

        #endregion

        #region Public Methods

        public void SetFightPositions(List<Pos> list)
        {
            // FightAlarmManager passes null or a freshly built list, so with its calls equal
            // references occur when both are null; then only a change in ShouldRun triggers a
            // brain check.
            if (list == fightPositions)
            {
                if (ShouldRun != Running)
                {
                    CurrentBrain.CheckBrain();
                }
                           
                return;
            }

            if ((fightPositions == null && list != null) ||
                (fightPositions != null && list == null))
            {
                fightPositions = list;
                CurrentBrain.CheckBrain();
                return;
            }

            // Lists are compared by an order-independent hash; when the target set changes while
            // the unit is already moving and not yet fighting, GoThere is reissued toward the new
            // positions instead of re-evaluating the brain.
            if (Hash(fightPositions) != Hash(list))
            {
                fightPositions = list;

                if (Running && !Entity.Fight.Running)
                {
                    Thought.WhenTriggered().Do(GoThere).Trigger();
                }
                else
                {
                    CurrentBrain.CheckBrain();
                }                
            }
            else if (ShouldRun != Running)
            {
                CurrentBrain.CheckBrain();
            }
        }

        /// <summary>
        /// XOR of the position hashes, so [a, b] and [b, a] give the same value and an empty list
        /// gives 0.
        /// </summary>
        private int Hash(List<Pos> l)
        {
            int hash = 0;
            foreach (var pos in l)
            {
                hash ^= pos.GetHashCode();
            }
            return hash;
        }

        public ActivityInfo ActivityInfo 
        {
           get
           {
             return new ActivityInfo
             {
               ActivityDescription = Loca.activity_alarm,
               ActivityType = ActivityTypeEn.FightAlerted
             };
           }
        }

        private bool IsPositionReachable(Pos t)
        {
          return Entity.IsReachable(t);
        }
        #endregion

        #region Data
        /// <summary>
        /// The positions are persisted; mover is not, and it is looked up again in OnEndCreate.
        /// </summary>
        [Persist]
        [Hidden]
        private List<Pos> fightPositions;
        private Mover mover;
        #endregion
    }
}
