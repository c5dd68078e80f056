using System.Collections.Generic;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Brain used by the King Robert boss. King Robert walks around points of interest and to not go farther away from his spawn point.
    /// </summary>
    public class KingRobertWalkBrain : ActivityFightAware, IActivityPerformAll, IActivityPriorized, IBrainStartActivity

    {
        [Persist, Hidden]
        Pos spawnPosition;

        [Persist, EditorRadiusAttribute("1,0,1")]
        float allowedDistanceFromSpawnPosition = 12;

        [Persist, AllowChildSceneViewAttribute]
        Pos[] pointsOfInterest = new Pos[0];

        [ConstantAttribute]
        [Persist]
        float waitTimeMax = 3;

        public override void OnPush()
        {
            base.OnPush();

            // An unset spawn position is treated as Pos.Zero, so the first push records the
            // current position. A real spawn exactly at the origin would be recaptured on every
            // push.
            if (spawnPosition == Pos.Zero)
            {
                spawnPosition = Entity.Location.Position;
            }
            // Whenever the king is beyond allowedDistanceFromSpawnPosition (12 by default), this
            // thought interrupts the wander and walks him back.
            Thought.When(TooFarFromSpawnPosition).Do(WalkBackToSpawnPosition);
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            while (true)
            {
                if (pointsOfInterest.Length > 0)
                {
                    // With no points of interest the loop only waits, so the king stays where he
                    // is.
                    yield return MoveIfPossible(pointsOfInterest.RandomItem());
                }

                // The pause is random between 0 and waitTimeMax seconds, 3 by default.
                yield return Wait(RandomUtil.NextFloat(0, waitTimeMax));
            }
        }

		/// <summary>
		/// Returns an activity that moves the unit back to his spawnPosition
		/// </summary>
        BrainInstruction WalkBackToSpawnPosition()
        {
            return Move(spawnPosition, 1.0f);
        }

        bool TooFarFromSpawnPosition()
        {
            var pos = Entity.Location.Position;
            return !pos.InRange(spawnPosition, allowedDistanceFromSpawnPosition);
        }

        public int ActivityPriority
        {
            get { return 200; }
        }
    }

}
