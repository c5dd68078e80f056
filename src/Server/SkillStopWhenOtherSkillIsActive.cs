/*
 * Watches another skill of the same master and stops this skill once that skill reaches the
 * configured stage. The check runs every checkInterval seconds from preparing on. With
 * alsoPreventStart set, the same test also blocks starting.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillStopWhenOtherSkillIsActive : SkillComponent, ISkillCouldPerform
	{
		[EvilRequireComponent(typeof(Skill))]
		[Persist]
		private EntityTemplate otherSkill;

		[Persist]
		private SkillStage stage;

		[Persist]
		private bool alsoPreventStart;

		[Hidden]
		[Persist]
		private Skill mySkill;

		[Persist]
		private float checkInterval = 0.5f;

		public override void OnMasterInitialized()
		{
			// The other skill is looked up once, when the master initializes.
			mySkill = Skill.Master.Child<Skill>(otherSkill);
			if (mySkill == null)
				Error(this, "Could not find otherSkill {0} on {1}", otherSkill, Skill.Master);
		} // func

		public override void OnStartPreparing()
		{
			// Without a valid other skill, no polling is scheduled.
			if (!mySkill.IsValid())
				return;

			Skill.Thought.Every(checkInterval).When(ShouldStopSkill).Stop();
		} // func

		private bool ShouldStopSkill()
		{
			if (!mySkill.IsValid())
				return false;

			if(stage == SkillStage.Preparing && mySkill.Stage == SkillStage.Preparing)
				return true;
			// Otherwise the result follows SkillStage ordering; e.g. a configured Casting matches
			// while the other skill is in Casting or any later value.
			return stage <= mySkill.Stage;
		} // func

		public LocaContext CouldPerform(Skill.SkillData data)
		{
			// check, if other skill is in the right state, when starting
			if (alsoPreventStart)
			{
				if(ShouldStopSkill())
					return Loca.casterror_invalid_time;
			} // if

			return LocaContext.Null;
		} // func
	} // class
} // ns
