using System.Collections.Generic;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Walks PatrolPath back and forth, pausing at both ends. Example with 4 points:
    /// 0,1,2,3,2,1,0,1...
    /// </summary>
    class PixieAugustinusPatrolBrain : Activity, IActivityPerformAll
    {
		[Persist, Hidden]
		int currentPatrolIndex = 0;

		[Persist, Hidden]
		int patrolDirection = 1;

		[System.NonSerialized]
		Location[] patrolPath = new Location[0];
		[System.NonSerialized]
		public float waitTimeAtEndOfPatrol = 3;

	    public override void OnEndCreate(bool isNewCreated)
	    {
		    base.OnEndCreate(isNewCreated);
			var walkBrain = Entity.Cmp<PixieAugustinusWalkBrain>();
			// Settings are copied from the walk brain at creation and are not persisted here.
			patrolPath = walkBrain.PatrolPath;
		    waitTimeAtEndOfPatrol = walkBrain.WaitTimeAtEndOfPatrol;
	    }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            // Without patrol points she stands still for a while; ending at once would make the
            // walk brain restart the patrol again and again within the same frame.
            if (patrolPath.Length == 0)
            {
                yield return Wait(waitTimeAtEndOfPatrol);
                yield break;
            }
            while (true)
            {
                // At the last point she only turns to face that location's direction. Any other
                // point is actually walked to.
                if (currentPatrolIndex == patrolPath.Length - 1)
                {
                    //We are at the last patrol point. Turn to face its direction and wait for a few seconds before going back
                    yield return MoveTurn(patrolPath[currentPatrolIndex].location, BrainAbortAction.Continue);
                    yield return Wait(waitTimeAtEndOfPatrol);
                }
                else
                {
                    // An empty path never reaches this branch, as the patrol waits and ends before
                    // the loop.
                    yield return MoveIfPossible(patrolPath[currentPatrolIndex].Position);
                }

                if (currentPatrolIndex == 0)
                {
                    //If we are at index 0 we sill also wait
                    yield return Wait(waitTimeAtEndOfPatrol);
                }

                if (patrolPath.Length > 1)
                    currentPatrolIndex += patrolDirection;

                // The direction flips on reaching either end, so the next step heads back the
                // other way.
                if (currentPatrolIndex >= patrolPath.Length - 1 || currentPatrolIndex == 0)
                {
                    patrolDirection *= -1;
                }
            }
        }

        public void FindNearestPatrolPoint()
	    {
		    var pos = Entity.Location.Position;
		    var minIndex = 0;
		    var minDist = float.MaxValue;
		    for (var i = 0; i < patrolPath.Length; i++)
		    {
			    var dist = patrolPath[i].Position.DistanceSq(pos);
			    if (dist < minDist)
			    {
				    minIndex = i;
				    minDist = dist;
			    }
		    }

		    // A point in the middle keeps its previous direction, and only the ends force the
		    // direction.
		    currentPatrolIndex = minIndex;
		    //if we found index 0 or patrolPath.Length - 1 (which is at this point basically only index 0), ensure that we move in the right direction
		    if (currentPatrolIndex == 0)
			    patrolDirection = 1;
		    else if (currentPatrolIndex == patrolPath.Length - 1)
			    patrolDirection = -1;
	    }
    }
}
