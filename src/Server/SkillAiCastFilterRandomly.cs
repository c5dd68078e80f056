/*
 * Makes a random cast decision and keeps it for a set period, so repeated checks within that
 * window give the same answer.
 */
using Seltalia.Shared;
namespace Seltalia.Server
{
    public class SkillAiCastFilterRandomly : SkillAiCastFilterBase
    {
        [Persist]
        [Hidden]
        private bool decision;

        [Persist]
        [Hidden]
        private float decisionValidUntil;

        [Persist]
        private float percentChanceToCast = 50;

        [Persist]
        private float newDecisionEverySeconds = 5;

        public override bool ShouldCast(Skill.SkillData data)
        {
            // The expiry starts at 0, so the first check rolls; with the defaults, a roll at
            // percentChanceToCast 50 holds for 5 seconds of AI.Time.
            if (decisionValidUntil <= AI.Time)
            {
                decision = RandomUtil.NextChance(percentChanceToCast);
                decisionValidUntil = AI.Time + newDecisionEverySeconds;
            }

            return decision;
        }
    }
}
