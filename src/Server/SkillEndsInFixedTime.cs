using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// This Neutralizer sets the effecttime to a fix value so its result is not AIDependend anymore. If the Skill is still running at this time event, it stops the skill.
	/// </summary>
	/// <seealso cref="SkillTimingBase"/>
	public class SkillEndsInFixedTime : SkillComponent
	{
		/// <summary>
		/// The amount of time effecttime will be set to.
		/// </summary>
		[Persist]
		private float secondsUntilSkillEnds;

		public override void OnStartEffect()
		{
			base.OnStartEffect();
			// When secondsUntilSkillEnds have passed after the effect starts, the skill stops if
			// it is still running.
			Skill.Thought.Every(secondsUntilSkillEnds).Stop();
		} // func
	} // class
} // ns
