/*
 * At a fixed interval, asks the master's Fight which skill and target it would pick now, and stops
 * this skill when the answer differs.
 */
using Seltalia;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillStopWhenBetterSkillOrTargetAvailable : SkillComponent
	{
		[Persist, Hidden] Thought stopThought;

		[Persist] bool onlyDuringPreparingPhase = true;

		[Persist] float checkInterval = 1.5f;

		public override void OnStartPreparing ()
		{
			stopThought = Skill.Thought.Every (checkInterval).When (HaveBetterTargetOrSkill).Stop ();
		}

		public override void OnStartCasting ()
		{
			// By default the check is disposed once casting starts, so a cast already in progress
			// is not stopped by it.
			if (onlyDuringPreparingPhase && stopThought.IsValid ()) {
				stopThought.Dispose ();
			}
		}

		bool HaveBetterTargetOrSkill ()
		{
			var master = Skill.Master;
			var fight = master.Fight;
			var selectCasterSkill = fight.FindSkillAndData (true);

			// Either a different skill, or the same skill with a different target, causes the
			// stop.
			if (selectCasterSkill.First != Skill) return true;
			if (selectCasterSkill.Second.Target != Skill.Data.Target) return true;
			return false;
		}
	}
}
