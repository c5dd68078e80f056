/*
 * Refuses casting while the master is detected. From effect start on, it stops the skill as soon
 * as detection activates.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillStopWhenDetected : SkillComponent, ISkillCouldPerform
	{
		public LocaContext CouldPerform(Skill.SkillData data)
		{
			if (Skill.Master.Combat.Detected == true)
				return Loca.casterror_invalid_time;
			return LocaContext.Null;
		} // func

		public override void OnStartEffect()
		{
			Skill.Thought.WhenEvent(Skill.Master.Combat.Detected.OnActivated).Stop();
		} // func
	} // class
} // ns
