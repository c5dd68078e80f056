/*
 * Start activity at priority 200 for the pixie. It installs the fight transition on push and
 * removes it on pop. When the king starts a fight, a triggered thought makes her follow him with a
 * speed bonus and records the time. PerformAll then trails the king for
 * `timeAfterCombatFollowingKingRobert` seconds after the last fight. After that it runs
 * PixieAugustinusPatrolBrain, which copies PatrolPath and WaitTimeAtEndOfPatrol in its own
 * OnEndCreate, re-aiming it at the nearest patrol point first.
 */
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(PixieAugustinusFightBrain))]
    public class PixieAugustinusWalkBrain : Activity, IActivityPerformAll, IActivityPriorized, IBrainStartActivity
    {
		[Persist]
		public Location KingRobert;

		[Persist, Hidden]
		Thought kingRobertGotAttacked;

        [Persist]
        public Location[] PatrolPath = new Location[0];

        [Persist]
        public float WaitTimeAtEndOfPatrol = 3;

        [System.NonSerialized]
        private PixieAugustinusPatrolBrain patrolBrain;

		[Persist]
		float timeAfterCombatFollowingKingRobert = 15;

		[Persist, Hidden]
		public float LastTimeInFight = -1;

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			if (isNewCreated)
			{
				// Registered only when the entity is newly created.
				KingRobert.Entity.Fight.FightStart.Register(OnKingRobertStartedFight);
			}
            // Adds the patrol brain if it is absent, so the Wait on it in PerformAll has a target.
            patrolBrain = Entity.CmpOrAdd<PixieAugustinusPatrolBrain>();
        }

        void OnKingRobertStartedFight()
		{
			// The thought is cleared in OnPop, so a fight start while this brain is not pushed
			// triggers nothing.
			if (kingRobertGotAttacked.IsValid())
			{
				kingRobertGotAttacked.Trigger();
			}
		}

        public override void OnPush()
        {
            base.OnPush();
            Entity.Fight.InstallFightTransition(Entity.Brain, false);

			kingRobertGotAttacked = Thought.WhenTriggered("KingRobertGotAttacked").Do(FollowKingRobert);
        }

		BrainInstruction FollowKingRobert()
		{
            if (!KingRobert.IsValid())
            {
                return null;
            }

		    // Uses the fight brain's factor, so both brains apply and remove the same multiplier.
		    Mover.SpeedFactor *= Entity.Cmp<PixieAugustinusFightBrain>().FollowKingRobertSpeedFactor;
			Follower.Thought.WhenFinished().Do(RemoveSpeedBonus);
			// Counts the king's fight as her own, so PerformAll trails him afterwards.
			LastTimeInFight = AI.Time;
		    return Follow(KingRobert.Entity.Location, 2);
		}

	    BrainInstruction RemoveSpeedBonus()
	    {
	        Mover.SpeedFactor /= Entity.Cmp<PixieAugustinusFightBrain>().FollowKingRobertSpeedFactor;
	        return null;
	    }	    

        public IEnumerable<BrainInstruction> PerformAll()
        {
            yield return Wait(1);
            while (true)
            {
                var followedKing = false;
                // With LastTimeInFight 100 and a 15-second window, she trails the king until
                // AI.Time reaches 115, checking every 1.6 seconds.
                while (LastTimeInFight >= 0 && LastTimeInFight + timeAfterCombatFollowingKingRobert > AI.Time)
                {
                    if (KingRobert.IsValid())
                    {
                        // She only moves when farther than 3 from the king, so she does not
                        // re-follow every tick.
                        if (!Entity.Location.Position.InRange(KingRobert.Position, 3))
                        {
                            yield return Follow(KingRobert, 3);
                        }
                    }
                    yield return Wait(1.6f);
                    followedKing = true;
                }

                if (followedKing)
                {
                    //After we stopped following the king we need to find a new nearest patrol point as the pixie might now be far away from where she was patrolling
                    patrolBrain.FindNearestPatrolPoint();
                }
                // The patrol brain returns by itself only when its path is empty, after one wait;
                // then this loop re-checks the fight window.
                yield return Wait(patrolBrain, BrainAbortAction.Abort);
            }
        }

        public override void OnPop()
        {
            base.OnPop();
            Entity.Fight.UninstallFightTransition();
            kingRobertGotAttacked = null;
        }

        public int ActivityPriority
        {
            get { return 200; }
        }
    }
}
