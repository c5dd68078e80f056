using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Detects if the target has a magical or physical defensive like "taunt" and stops then the skill.
	/// </summary>
	public class SkillStopWhenTargetGetsResistance : SkillComponent, ISkillCouldPerform
	{
		[Persist]
		BuffPartCategoriesEn resistance;

		public LocaContext CouldPerform(Skill.SkillData data)
		{
			// A target already resistant is rejected before the cast starts.
			if (TargetHasResistance(data))
			{
				Log("Reject skill because target {0} is resistant to {1}", data.Target, resistance);
				return Loca.casterror_invalid_target;
			}

			return LocaContext.Null;
		} // func

		public override void OnStartPreparing()
		{
			if (Skill.Data.Target != null)
			{
				// CmpOrAdd ensures the target has a BuffManager, so the resistance event exists to
				// subscribe to.
				Skill.Thought.WhenEvent(Skill.Data.Target.CmpOrAdd<BuffManager>().OnResistanceChanged).Do(StopWhenResistant);
			}
		} // func

		private BrainInstruction StopWhenResistant()
		{
			// if target gets magic resistance, stop it
			if (TargetHasResistance(Skill.Data))
				return Skill.Stop();

			return null;
		}

		/// <summary>
		/// This is a convenience method to append a call if we have no parameterized data yet
		/// </summary>
		private bool TargetHasResistance()
		{
			return TargetHasResistance(Skill.Data);
		} // func

		/// <summary>
		/// This is a convenience method to just check, if the target of a skill has a resistance of the configured category
		/// </summary>
		/// <param name="data">The skill data holding the target to check</param>
		private bool TargetHasResistance(Skill.SkillData data)
		{
			// check, if our target has a "resistance" buff
			if (data.Target != null)
			{
				BuffManager target = data.Target.Cmp<BuffManager>();
				if (target != null)
				{
					if (target.HasResistance(resistance))
						return true;
				} // if
			} // if
			return false;
		} // func

	} // class
} // ns
