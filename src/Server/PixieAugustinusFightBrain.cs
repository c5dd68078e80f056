/*
 * Fight activity with the "Healer" role that keeps the pixie near the location named KingRobert on
 * her walk brain. Before any normal skill, if she is more than `followKingRobertDistance` away,
 * she speeds up by `FollowKingRobertSpeedFactor` and follows to within 4. The bonus is divided
 * back out when the follow finishes. On leaving the fight she stamps LastTimeInFight, which the
 * walk brain uses to keep following the king for a while.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(PixieAugustinusWalkBrain))]
	public class PixieAugustinusFightBrain : FightActivity
	{
		/// <summary>
		/// Not serialized; it is reread from the walk brain in every OnEndCreate, so it is restored
		/// after a load.
		/// </summary>
		[System.NonSerialized]
		Location kingRobert;

		[Persist]
		float followKingRobertDistance = 8;

		[Persist]
		public float FollowKingRobertSpeedFactor = 1.3f;

		public PixieAugustinusFightBrain()
		{
			Role = "Healer";
		}

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			kingRobert = Entity.Cmp<PixieAugustinusWalkBrain>().KingRobert;
		}

		bool ShouldFollowKingRobert()
		{
			var pos = Entity.Location.Position;
			return !pos.InRange(kingRobert.Position, followKingRobertDistance);
		}

        public override BrainInstruction TrySkill()
        {
            if (ShouldFollowKingRobert())
            {
                // Multiplied here and divided in RemoveSpeedBonus: 1.0 becomes 1.3 during the
                // follow, then 1.0 again.
                Mover.SpeedFactor *= FollowKingRobertSpeedFactor;
                Follower.Thought.WhenFinished().Do(RemoveSpeedBonus);
                return Follow(kingRobert, 4);
            }
            return base.TrySkill();
        }

        BrainInstruction RemoveSpeedBonus()
        {
            Mover.SpeedFactor /= FollowKingRobertSpeedFactor;
            return null;
        }	    

	    public override void OnPop()
	    {
		    base.OnPop();
			// Starts the walk brain's post-fight period, during which it trails the king before
			// patrolling.
			Entity.Cmp<PixieAugustinusWalkBrain>().LastTimeInFight = AI.Time;
	    }
	}
}
