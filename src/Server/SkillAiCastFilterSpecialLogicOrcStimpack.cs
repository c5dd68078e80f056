/*
 * Decides whether the master uses this skill from the balance between its enemies and nearby
 * attacking friends. When neither side clearly dominates, it falls back to whether a healer is
 * close.
 */
using System.Linq;

namespace Seltalia.Server
{
    public class SkillAiCastFilterSpecialLogicOrcStimpack: SkillAiCastFilterBase
    {
        [Persist]
        private float friendsCountRange = 12f;

        public override bool ShouldCast(Skill.SkillData data)
        {
            int enemies = Skill.Master.Combat.Enemies.Count();
            int friends = 0;

            foreach (var atkFriend in BrainUtils.FindAround<Combat>(Skill.Master, friendsCountRange))
            {
                if (!Combat.AreFriends(Skill.Master, atkFriend.Entity))
                    continue;
                if (!atkFriend.Entity.Has<Attack>())
                    continue;
                ++friends;
            }

            // Being outnumbered blocks the cast and being outnumbered more than twofold allows it.
            // With 2 friends, 5 enemies pass; with 3 friends, 5 enemies fall through to the healer
            // check.
            if (friends > enemies)
                return false;
            if (enemies > friends*2)
                return true;

            var healer = Skill.Master.WhiteboardOwner.Nearest("Healer");
            if (healer != null)
            {
                if (healer.Location.Position.InRange(Skill.Master.Location.Position, friendsCountRange))
                    return true;
            }

            return false;
        }
    }
}
