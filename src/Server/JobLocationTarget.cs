/*
 * Job aimed at a single Location. Its one target tile feeds the movement fill, its identity and
 * hash come from the target, and an invalid target makes the job unreachable.
 */
using System.Collections.Generic;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public abstract class JobLocationTarget : Job
    {
        public Location Target;

        public override bool IsSameJob(object obj)
        {
            // Equals has already matched exact types, so this cast cannot fail there.
            return this.Target == ((JobLocationTarget)obj).Target;
        }

        public override int GetTargetHashCode()
        {
            // A null target hashes to 0; otherwise the hash is the target entity's Id.
            return Target != null ? Target.Entity.Id : 0;
        }

        public override float GetArrivalTime(WorkerBrain worker)
        {
            if (!Target.IsValid())
            {
                return float.MaxValue;
            }
            return base.GetArrivalTime(worker);
        }

        public override string ToString()
        {
            return this.Category.ToString().Beautify() + " for " + (this.Target == null || this.Target.Entity == null ? null : this.Target.Entity.ToString());
        }

        public override IEnumerable<Tile> PossibleTargetTiles
        {
            get { return new[] { Target.Tile }; }
        }

        public override IEnumerable<Pos> EvilInterestPositions
        {
            get
            {
                if (Target == null)
                {
                    yield break;
                }
                yield return Target.Position;
            }
        }
    }
}
