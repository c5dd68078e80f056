/*
 * Marks a skill as toggleable: its effect stage returns Skill.BrainDead(), and SkillCooldown moves
 * an Auto cooldown to the skill's end.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillToggleable : SkillComponent, IComponentSynch
	{
		public override BrainInstruction OnEffect()
		{
			return Skill.BrainDead();
		} // func
	}
}
