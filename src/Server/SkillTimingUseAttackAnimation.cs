/*
 * Derives a skill's casting and effect durations from animation clips: casting lasts until an
 * event marker in the clip, and the effect phase covers the rest. OnStartCasting fills the
 * duration fields, or OnMasterInitialized does for the single-cast-animation variants. OnCasting
 * and OnEffect then each return a Wait for the stored time once, zero the field, and return null
 * on later calls. OnStartCasting therefore has to run before them in each cast.
 * GetSingleAnimationTimings is shared by the cast-animation and siege variants.
 */
using Seltalia.Shared;
using System;
using System.Linq;

namespace Seltalia.Server
{
	/// <summary>
	/// Timing that uses an attack animation. The effect occurs when an event 'OnEffect' happens.
	/// </summary>
	public class SkillTimingUseAttackAnimation : SkillTimingBase
	{
		[System.NonSerialized]
		private float castTime;
		[System.NonSerialized]
		private float effectTime;

		public override void OnStartCasting()
		{
			// Both times start at zero, so a missing or zero-length clip yields no waits and no
			// attack animation is triggered.
			castTime = effectTime = 0.0f;
			ServerAnimationClipInfo clip = Skill.Master.ServerAnimation.GetRandomAnimation( "attack" );
			if (clip == null)
				return;
			float length = clip.EffectiveLength;
			Assert( clip.Speed != 0.0f && length >= 0.0f, "Couldn't find length of animation {0}", clip.Clip );
			if (clip.Speed == 0.0f || length <= 0.0f)
				return;
			float time = clip.GetEffectiveEventTime( "OnEffect" );
			// -1 means the clip lacks the event, and 'OnHit' is the fallback. Without either
			// event, the whole length goes to the effect phase.
			if (time == -1.0f)
				time = clip.GetEffectiveEventTime("OnHit");
			if (time == -1.0f)
				effectTime = length;
			else
			{
				Assert( time <= length, "Event 'OnEffect' or 'OnHit' occurs after the end of animation {0}", clip.Clip );
				float speed = Skill.Master.ServerAnimation.GlobalAnimationSpeed;
				// Only the cast time is scaled by GlobalAnimationSpeed, with zero treated as 1 to
				// avoid dividing by zero. Example: an event at 0.5 in a 1.2 second clip at speed 2
				// gives castTime 0.25 and effectTime 0.7.
				if (speed == 0.0f)
					speed = 1.0f;
				castTime = time / speed;
				effectTime = length - time;
			}

			// trigger only here, in case the skills are set to run one after the other
			RSageControllerHelper.TriggerAttack( Skill.Master, clip.Clip );
		}

		public override BrainInstruction OnCasting()
		{
			Log("OnCasting: Wait for " + castTime );
			float time = castTime;
			// Zeroing after reading makes the next call return null, so the phase can advance.
			castTime = 0.0f;
			return time == 0.0f ? null : Skill.Wait( time );
		}

		public override BrainInstruction OnEffect()
		{
			Log("OnEffect: Wait for " + effectTime);
			float time = effectTime;
			effectTime = 0.0f;
			return time == 0.0f ? null : Skill.Wait( time );
		}
	}

	public class SkillTimingUseSpecialAnimation : SkillTimingBase
	{
		[System.NonSerialized]
		private float castTime;
		[System.NonSerialized]
		private float effectTime;
		[Persist]
		[SpecialAnimationName(UseSkillMaster = true)]
		private string animation;
		[Persist]
		private bool noBlendingIntoCastState;

		public override void OnStartCasting()
		{
			castTime = effectTime = 0.0f;
			// With no animation name, both phases take no time.
			if (string.IsNullOrEmpty(animation))
				return;
			
			ServerAnimationClipInfo clip = Skill.Master.ServerAnimation.GetAnimationInfo("special", animation);
			if (clip == null || clip.Clip == null)
			{
				Fail("Couldn't find special animation {0}", animation);
				return;
			}

			float length = clip.EffectiveLength;
			Assert(length >= 0.0f, "Couldn't find length of animation {0}", animation);
			if (length <= 0.0f)
				return;

			float time = clip.GetEffectiveEventTime("OnEffect");
			// Without an 'OnEffect' event, time becomes length, so castTime is the full length and
			// effectTime 0. Example: an event at 0.8 in a 2 second clip gives 0.8 and 1.2, with no
			// speed scaling.
			if (time == -1.0f)
				time = length;
			Assert( time <= length, "Event 'OnEffect' occurs after the end of animation {0}?", animation );

			// A negative event time other than -1 also gives the whole length to casting.
			if (time < 0.0f)
				castTime = length;
			else
			{
				castTime = time;
				effectTime = length - time;
			}
		}

		public override BrainInstruction OnCasting()
		{
			float time = castTime;
			castTime = 0.0f;
			// noBlendingIntoCastState switches to the special animation immediately instead of
			// going through ServerAnimation.SetSpecialAnimation.
			if (noBlendingIntoCastState)
				RSageControllerHelper.SetSpecialAnimationImmediate(Skill.Master, animation);
			else
				Skill.Master.ServerAnimation.SetSpecialAnimation(animation, false);
			return time == 0.0f ? null : Skill.Wait(time);
		}

		public override BrainInstruction OnEffect()
		{
			float time = effectTime;
			effectTime = 0.0f;
			return time == 0.0f ? null : Skill.Wait(time);
		}

		public override void OnEnd()
		{
			// Passing null resets the master's special animation once the skill ends.
			Skill.Master.ServerAnimation.SetSpecialAnimation(null, false);
		}
	}


	/// <summary>
	/// Special version of timing that uses the cast's animation time.
	/// Caster needs to have a single cast animation configured.
	/// Additionally, it triggers the animation on the caster.
	/// </summary>
	[Description("Use timing for Casting/Effect phase from cast animation. Caster needs to be configured with a single cast animation. Also plays the animation on the caster.")]
	public class SkillTimingUseCastAnimation : SkillTimingBase
	{
		[Persist]
		[Hidden]
		private float castTime;
		[Persist]
		[Hidden]
		private float effectTime;
		[Persist]
		[Hidden]
		private float currentCastTime;
		[Persist]
		[Hidden]
		private float currentEffectTime;
		[Persist]
		[CastAnimationIndex(CanUseSingle = true)]
		private int castAnimationIndex = -1;

		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();
			// Timings are read once at setup. OnStartCasting copies them into the current fields
			// each cast, so handing out the waits doesn't consume them.
			GetSingleAnimationTimings(Skill, castAnimationIndex, out castTime, out effectTime);
		}

		public static void GetSingleAnimationTimings(Skill skill, int castAnimationIndex, out float castTime, out float effectTime)
		{
			castTime = effectTime = 0.0f;
			ServerAnimationClipInfo[] clips = skill.Master.ServerAnimation.GetAnimationVariations("cast");
			// The indexed name, such as cast_2_single for index 2, is tried only when no plain
			// 'cast' variations exist and an index is configured.
			if (clips == null && castAnimationIndex != -1)
				clips = skill.Master.ServerAnimation.GetAnimationVariations("cast_" + castAnimationIndex + "_single");
			// Exactly one variation is required; none or several fail and leave both times at
			// zero.
			if (clips == null || clips.Length != 1)
			{
				skill.Fail("Needs to have a single cast animation.");
				return;
			}
			float length = clips[0].EffectiveLength;
			skill.Assert(length >= 0.0f, "Couldn't find length of animation {0}", clips[0].Clip);
			if (length <= 0.0f)
				return;
			float time = clips[0].GetEffectiveEventTime("OnEffect");
			// Without an 'OnEffect' event, the whole length is cast time and the effect phase is
			// zero.
			if (time == -1.0f)
			{
				time = length;
				castTime = length;
			}
			else
			{
				castTime = time;
				effectTime = length - time;
			}
		}

		public override void OnStartCasting()
		{
			currentCastTime = castTime;
			currentEffectTime = effectTime;
			RSageControllerHelper.TriggerCast( Skill.Master, false, castAnimationIndex );
		}

		public override BrainInstruction OnCasting()
		{
			float time = currentCastTime;
			currentCastTime = 0.0f;
			return time == 0.0f ? null : Skill.Wait(time);
		}

		public override BrainInstruction OnEffect()
		{
			float time = currentEffectTime;
			currentEffectTime = 0.0f;
			return time == 0.0f ? null : Skill.Wait(time);
		}
	}

	[Description("Use cast timing from different animations, depending on the immobilized state when the skill starts.")]
	public class SkillTimingRockThrowerSiege : SkillTimingBase
	{
		[Persist]
		[Hidden]
		private float castTimeOn;
		[Persist]
		[Hidden]
		private float effectTimeOn;
		[Persist]
		[Hidden]
		private float castTimeOff;
		[Persist]
		[Hidden]
		private float effectTimeOff;
		[Persist]
		[Hidden]
		private float currentCastTime;
		[Persist]
		[Hidden]
		private float currentEffectTime;

		[Persist]
		int animationIndexSiege = -1;
		[Persist]
		int animationIndexUnsiege = -1;

		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();
			SkillTimingUseCastAnimation.GetSingleAnimationTimings(Skill, animationIndexSiege, out castTimeOn, out effectTimeOn);
			SkillTimingUseCastAnimation.GetSingleAnimationTimings(Skill, animationIndexUnsiege, out castTimeOff, out effectTimeOff);
		}
		
		public override void OnStartCasting()
		{
			// A master that isn't immobilized uses the siege timings and animation index, and an
			// immobilized one uses the unsiege ones. The choice is made on every cast.
			bool isMobile = !Skill.Master.Cmp<Mover>().Immobilized;
			currentCastTime = isMobile ? castTimeOn : castTimeOff;
			currentEffectTime = isMobile ? effectTimeOn : effectTimeOff;
			RSageControllerHelper.TriggerCast(Skill.Master, false, isMobile ? animationIndexSiege : animationIndexUnsiege);
		}

		public override BrainInstruction OnCasting()
		{
			float time = currentCastTime;
			currentCastTime = 0.0f;
			return time == 0.0f ? null : Skill.Wait(time);
		}

		public override BrainInstruction OnEffect()
		{
			float time = currentEffectTime;
			currentEffectTime = 0.0f;
			return time == 0.0f ? null : Skill.Wait(time);
		}
	}
}
