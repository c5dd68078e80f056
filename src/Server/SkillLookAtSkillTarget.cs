/*
 * Turns the caster toward what the skill targets while casting. An entity target becomes the
 * animation partner until the skill ends. A position target only sets the caster's heading once,
 * from the caster toward that position.
 */
using Enumerable = System.Linq.Enumerable;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillLookAtSkillTarget : SkillComponent
	{
        #region Callbacks

        public override void OnStartCasting() {
            if (Skill.Data.Target != null) {
                Skill.Master.ServerAnimation.SetCurrentAnimationPartner(Skill.Data.Target, true);
            }
            else { // look at position otherwise
                RLookAtTarget.LookAtDirection(Skill.Master, (Skill.Data.Position - Skill.Master.Location.Position).ToHeading());
            }
        }
        public override void OnEnd() {
            // Only an entity target set a partner, so only then is the partner cleared.
            if (Skill.Data.Target != null) {
                Skill.Master.ServerAnimation.SetCurrentAnimationPartner(null, false);
            }
        }
        #endregion
	}
}
