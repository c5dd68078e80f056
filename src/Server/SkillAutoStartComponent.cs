/*
 * Base for skill components that start a skill themselves. It builds the SkillData from a
 * configured target mode: the caster, a set entity, the caster's position, or a set position.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public abstract class SkillAutoStartComponent : SkillComponent
    {
        public enum SkillTargetEn
        {
            Myself,
            Target,
            CasterPosition,
            Position
        }

        [Persist]
        [HiddenIf("Entity.Has", "SkillTargetSelf")]
        private SkillTargetEn skillTarget;

        [Persist]
        [AllowNull]
        [HiddenUnless("SkillTarget", "Target")]
        public Entity target;

        [Persist]
        [HiddenUnless("SkillTarget", "Position")]
        public Pos position;

        protected Skill.SkillData GetSkillData()
        {
            // A SkillTargetSelf component overrides the mode, matching the editor, which hides
            // skillTarget in that case.
            if (Skill.Entity.Has<SkillTargetSelf>())
                return Skill.SkillData.FromMyself();
            switch (skillTarget)
            {
                case SkillTargetEn.Myself:
                    return Skill.SkillData.FromMyself();

                case SkillTargetEn.Target:
                    return Skill.SkillData.FromTarget(target);

                case SkillTargetEn.CasterPosition:
                    return Skill.SkillData.FromPosition(Skill.Master.Location.Position);

                case SkillTargetEn.Position:
                    return Skill.SkillData.FromPosition(position);
            }
            // An enum value outside the four cases falls back to the caster.
            return Skill.SkillData.FromMyself();
        }
    }
}
