using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillOnlyWhenTargetIsReachable : SkillComponent, ISkillCouldPerform
	{
		public LocaContext CouldPerform(Skill.SkillData data)
		{
			// check, that target has no safe spot
			if (!Skill.Master.IsReachable(data.Position))
				return Loca.casterror_target_not_reachable;

			return LocaContext.Null;
		} // func
	} // class
} // ns
