using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// This Condition-Component, let the Skill be castable only when another skill is active (and specified by its own state, which may include "are casting")
	/// </summary>
	public class SkillOnlyWhenOtherSkillActive : SkillComponent, ISkillCouldPerform
	{
		/// <summary>
		/// The other skill that must be active. Needs a <see cref="SkillMaster"/>-Component on the skill master to show, that it is a valid skill.
		/// </summary>
		[EvilRequireComponent(typeof(Skill))]
		[Persist]
		private EntityTemplate otherSkill;

		/// <summary>
		/// Casting is allowed only while otherSkill runs on the same master. The master's
		/// SkillMaster decides this.
		/// </summary>
		public LocaContext CouldPerform(Skill.SkillData data)
		{
			// find the skillmaster that holds all skills as childs of it.
			SkillMaster skillMaster = Skill.Master.Cmp<SkillMaster>();
			// if there is no master, log an error. This should never happen, if there is a skill on the character and he is not immune
			if (skillMaster == null)
			{
				// A master without a SkillMaster counts as a setup error and blocks the cast.
				Fail("Internal Error: There is no SkillMaster on the master " + Skill.Master + " of the Skill " + Skill);
				return Loca.internal_error;
			}

			// check, if our other skill is active or not. If not, just don't cast this
			if (!skillMaster.HasRunningSkill(otherSkill))
				return Loca.casterror_invalid_time;

			return Loca.Null;
		} // func
	} // class
} // ns
