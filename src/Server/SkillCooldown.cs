/*
 * Gates a skill on a cooldown that starts at the stage chosen by cooldownStartsAt. CouldPerform
 * refuses the cast while time remains, and the stage hooks stamp NextTimeAvailable. In Auto mode a
 * normal skill starts its cooldown at casting, while a skill whose entity has SkillToggleable
 * starts it in OnEnd, so a toggled skill only cools down after it is switched off.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillCooldown : SkillComponent, ISkillCooldownProvider, ISkillCouldPerform, ISkillHasLoca
	{
		[Persist, Synch, Constant]
		[Description("Minimum time in seconds between two skill executions.")]
		private float cooldown = 0f;

		[Persist]
		private CooldownPhaseEn cooldownStartsAt = CooldownPhaseEn.Auto;

		[Persist, Synch, Hidden]
		private float nextTimeAvailable;

		/// <summary>
		/// The configured cooldown scaled by the master's cooldown factor; e.g. 10 s with a factor
		/// of 0.8 gives 8 s.
		/// </summary>
		public float EffectiveCooldown { get { return cooldown * Attack.GetCooldownFactor(Skill.Master); } }

		private float NextTimeAvailable
		{
			get { return nextTimeAvailable; }
			set { ServerUtils.Set<float>(this, 42359, ref nextTimeAvailable, value); }
		} // prop

		public float CooldownRemaining 
		{
			get
			{
				// A zero or negative effective cooldown means the skill is never on cooldown,
				// whatever timestamp is stored.
				if (EffectiveCooldown <= 0)
					return 0.0f;
				// e.g. NextTimeAvailable 25 and AI.Time 22 give 3; once the time has passed the
				// result is clamped to 0.
				return System.Math.Max(0.0f, NextTimeAvailable - AI.Time);
			} // get
		} // prop

		private enum CooldownPhaseEn
		{
			Auto,
			Casting,
			Effect,
			Ended,
		} // enum

		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			yield return SkillLocaEffect.Get(SkillLocaPrio.Cooldown, Loca.buff_cooldown, c.GetDefaultValue<float>("Cooldown"), BuffManipulator.Set, SkillLocaTypeEn.Cooldown);
		} // func

		public LocaContext CouldPerform(Skill.SkillData data)
		{
			if (CooldownRemaining > 0)
				return Loca.casterror_on_cooldown;
			// else
			return LocaContext.Null;
		}

		public override void OnStartCasting()
		{
			if (EffectiveCooldown <= 0)
				return;

			if (cooldownStartsAt == CooldownPhaseEn.Casting || (cooldownStartsAt == CooldownPhaseEn.Auto && !Entity.Has<SkillToggleable>()))
				SetCooldown();
		} // func

		public override void OnStartEffect()
		{
			if (EffectiveCooldown <= 0)
				return;

			if (cooldownStartsAt == CooldownPhaseEn.Effect)
				SetCooldown();
		} // func

		public override void OnEnd()
		{
			if (EffectiveCooldown <= 0)
				return;

			if (cooldownStartsAt == CooldownPhaseEn.Ended || (cooldownStartsAt == CooldownPhaseEn.Auto && Entity.Has<SkillToggleable>()))
				SetCooldown();
		} // func

		public void SetCooldown()
		{
			// The factor is read at the moment of the call, so later factor changes do not move a
			// cooldown that is already running.
			NextTimeAvailable = AI.Time + EffectiveCooldown;
		} // func
	} // class
} // ns
