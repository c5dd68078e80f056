/*
 * Range provider whose effective range is always 0.
 */
namespace Seltalia.Server
{
    public class SkillRangeCloseCombat : SkillRangeBase, ISkillRangeProvider
    {
        public float EffectiveRange
        {
            get { return 0; }
        }
    }
}
