/*
 * Stops the skill during preparation when the master loses invisibility or gets detected,
 * whichever event fires first.
 */
using Seltalia;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillStopWhenBecomeVisible : SkillComponent
	{
		public override void OnStartPreparing() {
			Skill.Thought.WhenEvent(Skill.Master.Combat.Invisible.OnDeactivated).Stop ();
			Skill.Thought.WhenEvent(Skill.Master.Combat.Detected.OnActivated).Stop ();
		}
	}
}
