
/*
 * Targets a position found by combining the master's current location with a configured offset
 * through the * operator.
 */
namespace Seltalia.Server
{
    public class SkillAiTargetSelectionPositionRelativeToCaster : SkillAiTargetSelectionBase
    {
        [Persist]
        private Pos offset;

        public override Skill.SkillData FindBestData(Combat combatTarget)
        {
            return Skill.SkillData.FromPosition(Skill.Master.Location.location * offset);
        }
    }
}
