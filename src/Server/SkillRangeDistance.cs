/*
 * Range provider for skills cast from a distance. The effective range is the persisted range
 * adjusted by Attack.GetEffectiveRange for the master. While casting, the skill stops once the
 * target cannot be reached without movement.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillRangeDistance : SkillRangeBase, ISkillRangeProvider, ISkillHasLoca
    {
        [Description("Maximum distance the skill can be cast in meter. Units will walk towards the target if out of range.")]
        [EditorRadius("0,1,1")]
        [Persist]
        float range;

        public float Range { get { return Attack.GetEffectiveRange(Skill.Master, range); }}

        float ISkillRangeProvider.EffectiveRange
        {
            get { return Range; }
        }

        private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
        {
            yield return SkillLocaEffect.Get(SkillLocaPrio.Range, Loca.buff_range, ComponentUtilsServer.GetDefaultValue<float>(c, "Range"), BuffManipulator.Set, SkillLocaTypeEn.Nothing);
        }

        public override void OnStartCasting()
        {
            // Checks TooFar every 0.4 while casting and stops when it holds. OnCasting also checks
            // it on each call.
            Skill.Thought.Every(0.4f).When(TooFar).Stop();
        }

        public override BrainInstruction OnCasting()
        {
            if (TooFar())
                return Skill.Stop();
            return null;
        }

        private bool TooFar()
        {
            // Any movement need other than NoNeed counts as too far.
            return !(Skill.CheckReachTarget(Skill.Data, true) == Seltalia.Server.Skill.MovementNeedEn.NoNeed);
        }
    }
}
