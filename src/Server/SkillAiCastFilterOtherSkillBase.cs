/*
 * Base for filters that inspect another skill of the same master, found lazily by template in the
 * master's SkillMaster.
 */
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public abstract class SkillAiCastFilterOtherSkillBase : SkillAiCastFilterBase
    {
        [EvilRequireComponent(typeof (Skill))]
        [Persist]
        private EntityTemplate template;

        [Hidden]
        [Persist]
        private Skill otherSkill;

        /// <summary>
        /// Set before the lookup, so a failed search is not repeated; this flag and otherSkill are
        /// both persisted fields.
        /// </summary>
        [Persist]
        [Hidden]
        private bool triedFindOtherSkill;

        public Skill OtherSkill
        {
            get
            {
                if (!triedFindOtherSkill)
                {
                    triedFindOtherSkill = true;
                    var master = Skill.Master.Cmp<SkillMaster>();
                    LoggingBase<IComponent>.Assert(Skill, master != null, "Master of skill {0} does not have a SkillMaster", this);
                    if (master == null)
                        return null;

                    // The first skill whose non-scene template equals the configured one wins; if
                    // none matches, later calls return null without searching again.
                    otherSkill = master.Skills.FirstOrDefault(s => s.Entity.TemplateNonScene == template);
                    LoggingBase<IComponent>.Assert(Skill, otherSkill != null, "Master of {0} does not have the assigned skill {1}", this, template);
                }

                return otherSkill;
            }
        }
    }
}
