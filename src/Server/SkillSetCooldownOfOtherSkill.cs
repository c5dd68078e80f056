/*
 * When the skill takes effect, puts the master's child skill built from otherSkill on cooldown;
 * nothing happens if no such SkillCooldown is found.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillSetCooldownOfOtherSkill : SkillComponent
	{
		[Persist, EvilRequireComponent (typeof(SkillCooldown))]
		EntityTemplate otherSkill;

		public override void OnStartEffect ()
		{
			var cooldown = Skill.Master.Child <SkillCooldown>(otherSkill);
			if (cooldown != null) cooldown.SetCooldown ();
		}
	}
}
