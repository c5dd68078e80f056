using Seltalia.Shared;
namespace Seltalia.Server
{
	/// <summary>
	/// This class makes it possible that a skill comes into effect at once or after a certain time.
	/// It could have a casting phase and/or an effect phase.
	/// </summary>
	public class SkillTimingConstantTime : SkillTimingBase
	{
		[Persist]
		[Description("Flat casting time in seconds.")]
		private float castingTime;
		[Persist]
		private float effectTime;
		[Persist]
		private bool useAnimation;
		[Hidden]
		[Persist]
		private bool alreadyWaitedCastingTime;
		[Hidden]
		[Persist]
		private bool alreadyWaitedEffectTime;

		[Persist]
		[HiddenIf("UseAnimation", "False")]
		[CastAnimationIndex(CanUseSingle = true, CanUseLooped = true)]
		private int castAnimationIndex = -1;

		#region SkillTimingBase Member

		public override void OnStartPreparing()
		{
			alreadyWaitedCastingTime = false;
			alreadyWaitedEffectTime = false;
		}

		public override void OnEnd()
		{
			alreadyWaitedCastingTime = false;
			alreadyWaitedEffectTime = false;
		}

		public override void OnStartCasting()
		{
			if (useAnimation)
				RSageControllerHelper.TriggerCast(Skill.Master, false, castAnimationIndex);
			base.OnStartCasting();
		}

		public override BrainInstruction OnCasting()
		{
			// A negative time ends the skill through BrainDead instead of waiting.
			if (castingTime < 0.0f)
				return Skill.BrainDead();
			// The flag makes the wait happen once; the next OnCasting call returns null and the
			// phase moves on.
			if (alreadyWaitedCastingTime || castingTime == 0.0f)
				return null;

			alreadyWaitedCastingTime = true;
			return Skill.Wait(castingTime);
		}

		public override void OnStartEffect()
		{
			if (useAnimation)
				RSageControllerHelper.TriggerCast(Skill.Master, true, castAnimationIndex);
			base.OnStartEffect();
		}

		public override BrainInstruction OnEffect()
		{
			if (effectTime < 0.0f)
				return Skill.BrainDead();
			if (alreadyWaitedEffectTime || effectTime == 0.0f)
				return null;
			alreadyWaitedEffectTime = true;
			return Skill.Wait(effectTime);
		}
		#endregion
	}

	/// <summary>
	/// Timing that adds the skill time (cast OR effect time) and the time
	/// it takes for the factor of the distance to the casting point and the projectile speed.
	/// </summary>
	public class SkillTimingEffectTimeBasedOnDistance : SkillTimingBase
	{
		[Persist]
		[Hidden]
		float effectTime;
		[Persist]
		float deltaTime;

		#region SkillTimingBase Member

		public override void OnStartEffect()
		{
			float projectileSpeed = Skill.ProjectileSpeed;
			// Effect wait is deltaTime plus travel time, e.g. distance 20 at speed 10 with
			// deltaTime 0.5 gives 2.5 seconds; zero speed gives no wait.
			effectTime = projectileSpeed != 0.0f ? deltaTime + Skill.Master.Location.Position.Distance(Skill.Data.Position) / projectileSpeed : 0.0f;
		}

		public override BrainInstruction OnEffect()
		{
			if (effectTime > 0.0f)
			{
				float time = effectTime;
				// Cleared so the wait is returned only once and the next call falls through to the
				// base behaviour.
				effectTime = 0.0f;
				return Skill.Wait(time);
			}
			return base.OnEffect();
		}
		#endregion
	}
}
