using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillStopWhenTargetPickedUpOrIgnored : SkillComponent, ISkillCouldPerform
	{
		public LocaContext CouldPerform(Skill.SkillData data)
		{
			if (data.Target != null)
			{
				// Combat is read without a null check, so a target must have a Combat component.
				if(data.Target.Combat.Ignored)
					return Loca.casterror_invalid_target;

				if (data.Target.Pickup != null && data.Target.Pickup.Carried)
					return Loca.casterror_invalid_target;
			} // if

			return LocaContext.Null;
		} // func

		public override void OnStartPreparing()
		{
			if(Skill.Data.Target != null)
			{
				// stop our skill when the target gets ignored and isn't able to attack back
				Skill.Thought.WhenEvent(Skill.Data.Target.Combat.Ignored.OnActivated).Stop();

				if(Skill.Data.Target.Pickup != null)
					Skill.Thought.WhenEvent(Skill.Data.Target.Pickup.BeforePickup).Stop();
			} // if
		} // func
	} // class
} // ns
