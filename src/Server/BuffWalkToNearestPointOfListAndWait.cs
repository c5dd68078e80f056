using UnityEngine;
using Seltalia.Shared;
using System.Collections.Generic;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public class WalkToNearestPointOfListOrder : ActivityData<string>, IActivityPerformAll
    {
        /// <summary>
        /// A missing list or no nearest entity waits one second and aborts the order.
        /// </summary>
        public IEnumerable<BrainInstruction> PerformAll()
        {
            var targetList = World.Cmp<Scripting.ScriptManager>().GetValue<List<Entity>>(Data);
            if (targetList != null)
            {
                Entity nearestTarget = BrainUtils.FindNearestEntity(Entity, targetList, true);
                if (nearestTarget == null)
                {
                    yield return Wait(1.0f);
                    yield return Abort();
                }

                yield return Move(nearestTarget.Location.Position);
            }
            else
            {
                yield return Wait(1.0f);
                yield return Abort();
            }
        }
    }

    /// <summary>
    /// Walks to nearest point in the list of points. Points are saved in a global script variable on the ScriptManager.
    /// Waits there forever with this buff active. Once the buff is removed, the normal AI is resumed.
    /// </summary>
    public class BuffWalkToNearestPointOfListAndWait : Buff.Part
    {
        [Persist]
        [GlobalScriptVariable(Type = typeof(List<Entity>))]
        string listOfTargets;

        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
        {
            // The walk order is set first, then a deactivatable do-nothing order is queued after
            // it so the creature stays at the point.
            e.Puppet.SetOrderActivity(e.CmpOrAdd<WalkToNearestPointOfListOrder>(), listOfTargets, false, false, true);

            var doNothing = e.CmpOrAdd<DoNothingDeactivatable>();
            doNothing.DoNothing = true;
            e.Puppet.SetOrderActivity(doNothing, listOfTargets, true, false, true);
        }

        public override void UnApply(Entity e)
        {
            // UnApply clears DoNothing and asks the brain to re-evaluate so the normal AI resumes.
            var doNothing = e.Cmp<DoNothingDeactivatable>();
            if (doNothing != null)
            {
                doNothing.DoNothing = false;
                if (e.Brain != null)
                {
                    e.Brain.CheckBrain();
                }
            }
        }
    }
}
