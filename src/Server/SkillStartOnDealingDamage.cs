/*
 * Starts the skill whenever the master deals damage. The defender becomes the target, or the
 * master itself when there is no defender. The skill runs only if it is not already running and
 * CouldPerform returns a null context.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillStartOnDealingDamage : SkillComponent
    {
        public override void OnMasterInitialized()
        {
            Skill.Master.Combat.DealDamage.Register(MasterDealtDamage);
        }

        private void MasterDealtDamage(Combat.DamageData d, Combat defender)
        {
            if (Skill.Running)
                return;
            Skill.SkillData skillData = defender == null ? Skill.SkillData.FromMyself() : Skill.SkillData.FromTarget(defender.Entity);
            // check if we can perform the skill
            if (!Skill.CouldPerform(skillData).IsNull)
                return;
            Skill.ExecuteWithData(skillData, false, false);
        }
    }
}
