/*
 * Allows a cast only when a buff's presence, on either the spell target or the skill's master,
 * matches the hasBuff flag.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillAiCastFilterDependsOnBuff : SkillAiCastFilterBase
    {
        public enum TargetEn
        {
            Target,
            Master
        }

        [Persist]
        [EvilRequireComponent(typeof (Buff))]
        private EntityTemplate buff;

        [Persist]
        private TargetEn checkBuffOn;

        /// <summary>
        /// The default of true requires the buff; false requires that it be absent.
        /// </summary>
        [Persist]
        private bool hasBuff = true;

        public override bool ShouldCast(Skill.SkillData data)
        {
            Entity target = (checkBuffOn == TargetEn.Master ? Skill.Master : data.Target);
            return BuffManager.HasBuff(target, buff) == hasBuff;
        }
    }
}
