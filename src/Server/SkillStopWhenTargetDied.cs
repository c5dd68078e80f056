/*
 * Stops the skill when its target dies. With minimumEffectTime set, a death during the effect ends
 * the skill only after that much effect time has passed. startOfEffectTime records when the effect
 * began, and 0 means the effect has not started.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillStopWhenTargetDied : SkillComponent
	{
		[Persist]
		private float minimumEffectTime;

		[Persist, Hidden]
		private float startOfEffectTime;

		public override void OnStartPreparing()
		{
			if (Skill.Data.Target != null && Skill.Data.Target.Combat != null)
			{
				if(minimumEffectTime > 0)
					Skill.Thought.WhenEvent(Skill.Data.Target.Combat.Died).Do(StopAfterMinimumEffectTime);
				else
					Skill.Thought.WhenEvent(Skill.Data.Target.Combat.Died).Stop();
			} // if

			startOfEffectTime = 0;
		} // func

		public override void OnStartEffect()
		{
			startOfEffectTime = AI.Time;
        } // func

		private BrainInstruction StopAfterMinimumEffectTime()
		{
			// A death before the effect started stops the skill immediately.
			if (startOfEffectTime == 0)
				return Skill.Stop();
			var effectTime = AI.Time - startOfEffectTime;
			// e.g. with a minimum of 3, an effect start at 10 and a death at 11, 1 s has elapsed,
			// so a stop is scheduled 2 s later.
			if(effectTime < 0 || effectTime >= minimumEffectTime)
				return Skill.Stop();
			Skill.Thought.Every(minimumEffectTime - effectTime).Stop();
			// Cleared so that a further death event stops the skill immediately instead of
			// scheduling again.
			startOfEffectTime = 0;
			return null;
		} // func

		public override void OnEnd()
		{
			startOfEffectTime = 0;
        } // func
	} // class
} // ns
