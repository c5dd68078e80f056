/*
 * Runs when a skill's effect starts and completes production on the Workstation of the skill's
 * Master, failing when that entity has none.
 */
namespace Seltalia.Server
{
    public class SkillWorkstationProduce : SkillComponent
    {
        public override void OnStartEffect()
        {
            var workstation = Skill.Master.Cmp<Workstation>();
            if (workstation == null)
            {
                this.Fail("SkillWorkstationProduce must be attached to a skill executed on a workstation");
                return;
            }
            workstation.FinishProduction();
        }
    }
}
