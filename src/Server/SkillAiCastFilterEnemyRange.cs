/*
 * Gates a cast on the distance between the spell target and the skill's master: either within a
 * configured range or beyond it.
 */
namespace Seltalia.Server
{
    public class SkillAiCastFilterEnemyRange : SkillAiCastFilterBase
    {
        public enum TargetEn
        {
            WithinRangeOf,
            FurtherAwayThan
        }

        [Persist]
        private TargetEn whenTargetIs;

        [Persist]
        private float range = 5;

        public override bool ShouldCast(Skill.SkillData data)
        {
            Entity target = data.Target;
            // Without a target or a location there is no distance to test, so the cast is blocked.
            if (target == null)
                return false;

            Location targetLocation = target.Location;

            if (targetLocation == null)
                return false;

            // Squared distances avoid a square root: with range 5 the limit is 25, and a target
            // exactly 5 away counts as within.
            float dis2 = targetLocation.Position.DistanceSq(Skill.Master.Location.Position);
            float range2 = range*range;

            switch (whenTargetIs)
            {
                case TargetEn.FurtherAwayThan:
                    return dis2 > range2;

                case TargetEn.WithinRangeOf:
                    return dis2 <= range2;

                default:
                    return false;
            }
        }
    }
}
