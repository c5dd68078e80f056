using UnityEngine;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Use <see cref="SkillTimingBase.castTime"/> for Casting using the in_clipname. After this client-side the loop_clipname is played until the fixed <see cref="loopTime"/> reaches and the cast_end event gets sent.
	/// The fixed <see cref="loopTime"/> should be equal or greater than the time of the loop_clipname to ensure, that the loop_clipname gets played completely. 
	/// When <see cref="loopTime"/> run out, the <see cref="SkillTimingBase.effectTime"/> is used for <see cref="Skill.StartEffect"/> phase, when the effect starts.
	/// After <see cref="loopTime"/> is changed to <see cref="loopTimeEffect"/> at the half of the time and loop_effect_clipname plays in this time. At the end the effectTime clipname is played.
	/// The cast_end event get send when <see cref="loopTime"/> + <see cref="SkillTimingBase.effectTime"/> runs out to play the shrink clipname afterwards.
	/// </summary>
	[Description("Use timing for Casting/Effect phase from cast_loop animation. Also plays the animation on the caster and if an cast_end is assigned, plays this afterwards.")]
	public class SkillTimingUseLoopedCastAnimation : SkillTimingBase
	{
		public enum LoopStageEn
		{
			Casting,
			Effect,
		} // enum

		/// <summary>
		/// Determines, which phase is extended by the loopTime.
		/// </summary>
		[Constant]
		[Persist]
		private LoopStageEn loopIs = LoopStageEn.Casting;

		/// <summary>
		/// Time in seconds, the loop phase should be.
		/// </summary>
		[Constant]
		[Persist]
		private float loopTime = 3.0f;

		[Persist, Hidden]
		private float castTime;

		[Persist, Hidden]
		private float effectTime;

		[Persist, Hidden]
		private float timeUntilTrigger;

		[Persist]
		[CastAnimationIndex(CanUseLooped = true)]
		private int castAnimationIndex = -1;

		[Persist, Hidden]
		private float currentCastTime;

		[Persist, Hidden]
		private float currentEffectTime;

		[Persist, Hidden]
		private bool sentCastStart;

		[Persist, Hidden]
		private bool sentEffectStart;

		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();

			// GetClipInfo writes the OnEffect event time into its first out argument and the
			// effective length into its second. A missing clip gives -1 and 0.
			float castInClip, castLength, endLength, endEventTime; 
			GetClipInfo("in", out castInClip, out castLength);
			GetClipInfo("end", out endLength, out endEventTime);

			// With the loop in Casting, the cast phase lasts exactly loopTime. The effect trigger
			// fires early enough for the end clip to finish with it. Example: loopTime 3 and
			// endLength 0.5 give timeUntilTrigger 2.5.
			if (loopIs == LoopStageEn.Casting)
			{
				// A value of -1 from a missing clip or event is clamped so it cannot lengthen the
				// trigger time.
				if (endLength < 0)
					endLength = 0;
				castTime = loopTime;
				effectTime = endEventTime - endLength;

				timeUntilTrigger = loopTime - endLength;
			}
			else
			{
				// If the in clip has no OnEffect event, the whole clip length is the cast time.
				if (castInClip < 0)
					castInClip = castLength;
				castTime = castInClip;
				effectTime = loopTime;

				// With the loop in Effect, the trigger equals cast plus effect time, so
				// OnStartCasting schedules nothing and OnEnd sends the effect stage.
				timeUntilTrigger = castTime + effectTime;
			} // if-else
		}

		/// <summary>
		/// Get convenient variables from the animationClipInfo dictionary
		/// </summary>
		/// <param name="name">clipname</param>
		/// <param name="onEffect">eventtime</param>
		/// <param name="length">effective animation length</param>
		private void GetClipInfo(string name, out float onEffect, out float length)
		{
			// These defaults are kept when no clip of that name exists.
			onEffect = -1;
			length = 0f;

			// An index of -1 selects "cast_in"/"cast_end"; index 2 selects
			// "cast_2_in"/"cast_2_end".
			if (castAnimationIndex != -1)
				name = "cast_" + castAnimationIndex + "_" + name;
			else
				name = "cast_" + name;

			ServerAnimationClipInfo[] clips = Skill.Master.ServerAnimation.GetAnimationVariations(name);
			if (clips == null || clips.Length == 0)
				return;

			// Only the first variation is read, so any further variation would not match the
			// timing computed here.
			if (clips.Length > 1)
				Warn(this, "Animation {0} must have only one variation to be used in SkillTimingUseLoopedCastAnimation", name);

			ServerAnimationClipInfo clipInfo = clips[0];
			length = clipInfo.EffectiveLength;
			onEffect = clipInfo.GetEffectiveEventTime("OnEffect");
		}

		public override void OnStartPreparing()
		{
			// Both flags are cleared so that every run sends its own cast start and effect
			// trigger.
			sentCastStart = false;
			sentEffectStart = false;
		}

		public override void OnStartCasting()
		{
			currentCastTime = castTime;

			RSageControllerHelper.TriggerCast(Skill.Master, false /* trigger cast start */, castAnimationIndex);
			sentCastStart = true;

			// it should trigger the casting-end, when the effecttime is somewhere in the middle of the loop-cycle
			if (timeUntilTrigger < castTime + effectTime)
			{
				// A zero or negative delay fires the effect stage at once instead of scheduling
				// it.
				if (timeUntilTrigger <= 0)
					TriggerCastEffectStage();
				else
					Skill.Thought.Every(timeUntilTrigger).Do(TriggerCastEffectStage).Once();
			} // if
		}

		/// <summary>
		/// The flags are persisted so that a loaded game can replay the client animation of the
		/// stage it was in.
		/// </summary>
		public override void OnSaveGameLoaded()
		{
			// if we just resumed in any stage we might have to trigger the animation.
			if (sentCastStart)
				RSageControllerHelper.TriggerCast(Skill.Master, false,  /* trigger cast start */ castAnimationIndex);

			if (sentEffectStart)
				RSageControllerHelper.TriggerCast(Skill.Master, true, castAnimationIndex);
		}

		private BrainInstruction TriggerCastEffectStage()
		{
			// This guard stops a double send when both the scheduled trigger and OnEnd reach here.
			if (sentEffectStart)
				return null;

			RSageControllerHelper.TriggerCast(Skill.Master, true, castAnimationIndex);
			sentEffectStart = true;
			return null;
		}

		public override BrainInstruction OnCasting()
		{
			// The wait is consumed on the first call, so the next call returns null and the stage
			// moves on.
			float wait = currentCastTime;
			currentCastTime = 0;
			return wait == 0 ? null : Skill.Wait(wait);
		}

		public override void OnStartEffect()
		{
			currentEffectTime = effectTime;
		}

		public override BrainInstruction OnEffect()
		{
			float wait = currentEffectTime;
			currentEffectTime = 0;
			return wait == 0 ? null : Skill.Wait(wait);
		}

		public override void OnEnd()
		{
			// The effect stage is still sent when the skill ends before the trigger ran, so the
			// client leaves the loop.
			if (sentCastStart && !sentEffectStart)
				TriggerCastEffectStage();

			sentCastStart = sentEffectStart = false;
		}
	} // class
} // ns
