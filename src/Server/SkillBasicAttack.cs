/*
 * A single-target attack with a cooldown, an optional range and a hit timed to the animation.
 * OnStartCasting sets when the skill is next available, then splits the randomized cooldown into
 * castTime (up to the animation's OnEffect event) and effectTime (the rest). OnCasting waits out
 * castTime, OnStartEffect deals the damage, OnEffect waits out effectTime, and OnEnd clears the
 * animation partner. Damage and cooldown are scaled by the master's Attack factors. The same
 * scaling feeds AI scoring through ApproximatelyTotalDamage and EffectiveCooldown.
 */
using System.Collections.Generic;
using Seltalia.Shared;
namespace Seltalia.Server
{

    public class SkillBasicAttack : SkillComponent, ISkillCooldownProvider, ISkillTotalDamageProvider, ISkillRangeProvider,
        ISkillAiTargetSelection, ISkillCouldPerform, ISkillHasLoca
    {
        /// <summary>
        /// Effect lines are built from template defaults: damage, cooldown, and range only when it
        /// is above 0.
        /// </summary>
        private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
        {
            yield return SkillLocaEffect.GetDamage(Loca.buff_damage_factor, c.GetDefaultValue<Damage>("Damage"));
            yield return SkillLocaEffect.Get(SkillLocaPrio.Cooldown, Loca.buff_cooldown,
                                             c.GetDefaultValue<float>("Cooldown"), BuffManipulator.Set, SkillLocaTypeEn.Cooldown);
            float range = c.GetDefaultValue<float>("Range");
            if (range > 0)
            {
                yield return SkillLocaEffect.Get(SkillLocaPrio.Range, Loca.buff_range, range, BuffManipulator.Set, SkillLocaTypeEn.Nothing);
            }

        }
        [Persist]
        public Damage Damage;
        [Persist, Description("Range in m or 0 for 'close combat'"), EditorRadius("0,1,0")]
        float range = 0;
        [Persist, Hidden]
        float castTime = 0;
        [Persist, Hidden]
        float effectTime = 0;

        /// <summary>
        /// Stored so a running cooldown survives saving.
        /// </summary>
        [Persist, Hidden]
        float NextTimeAvailable;

        [Persist, Description("Attack speed in seconds (how many seconds does this attack need to execute)"), Buffable]
        float cooldown = 1f;

        float ISkillCooldownProvider.CooldownRemaining
        {
            get
            {
                // The remaining time is clamped at 0, and it is 0 whenever the effective cooldown
                // is not positive.
                return EffectiveCooldown <= 0 ? 0 : System.Math.Max(0, NextTimeAvailable - AI.Time);
            }
        }

        Damage ISkillTotalDamageProvider.ApproximatelyTotalDamage
        {
            get { return Damage * Attack.GetDamageFactor(Skill.Master); }
        }

        public float EffectiveCooldown
        {
            get
            {
                return cooldown * Attack.GetCooldownFactor(Skill.Master);
            }
        }

        public float EffectiveRange
        {
            get
            {
                return Attack.GetEffectiveRange(Skill.Master, range);
            }
        }

        public bool IsRanged
        {
            get
            {
                // A range of 0 means close combat, so the attack is ranged only when the effective
                // range is above 0.
                return EffectiveRange > 0;
            }
        }

        Skill.SkillData ISkillAiTargetSelection.FindBestData(Combat combatTarget)
        {
            return combatTarget == null ? null: Skill.SkillData.FromTarget(combatTarget.Entity);
        }

        /// <summary>
        /// Checks in order: zero damage, a missing target, then a cooldown still running.
        /// LocaContext.Null means the skill can be performed.
        /// </summary>
        public LocaContext CouldPerform(Skill.SkillData data)
        {
            if (Damage.Amount == 0)
            {
                return (LocaContext)Loca.internal_error;
            }
            if (data.Target == null)
            {
                return (LocaContext)Loca.casterror_invalid_target;
            }
            // Is the required time left to fulfill this skill?
            if (AI.Time < NextTimeAvailable)
            {
                return (LocaContext)Loca.casterror_invalid_time;
            }
            return LocaContext.Null;
        }

        public override void OnStartCasting()
        {
            // While the master still has to move, nothing is timed and no cooldown starts.
            if (Skill.CheckReachTarget(Skill.Data, false) != Skill.MovementNeedEn.NoNeed)
                return;

            // The cooldown is randomized by ±10%: an effective cooldown of 2 gives 1.8 to 2.2
            // seconds.
            float castDelta = EffectiveCooldown * RandomUtil.NextFloat(0.9f, 1.1f);
            NextTimeAvailable = AI.Time + castDelta;

            var randomAnimation = Skill.Master.ServerAnimation.GetRandomAnimation("attack");
            if (randomAnimation == null || randomAnimation.Clip == null || randomAnimation.Length == 0)
            {
                // Without a usable animation, the hit lands halfway through the cooldown.
                castTime = EffectiveCooldown / 2;
            }
            else
            {
                float speed = Skill.Master.ServerAnimation.GlobalAnimationSpeed;
                // A speed of 0 is treated as 1 so the division below stays finite.
                if (speed == 0)
                    speed = 1;
                castTime = randomAnimation.GetEffectiveEventTime("OnEffect");
                if (castTime == -1)
                {
                    LoggingBase<IComponent>.Warn(this, "No OnEffect event for attack {0} of {1}. Make sure the event is defined, the events are applied to the meta, the asset link is up to date, and that it's not caused by a detached prefab in some map.",
                         randomAnimation.Clip, Skill.Master);
                    castTime = randomAnimation.EffectiveLength / 2; // Not the perfect substitute, but at least the unit will try to do something
                }
                castTime = castTime / speed;
            }
            // Example: castDelta 2.0 with OnEffect at 0.6 s and speed 1.5 gives castTime 0.4 and
            // effectTime 1.6. If castTime is longer than castDelta, effectTime goes negative and
            // OnEffect skips its wait.
            effectTime = castDelta - castTime;
            RSageControllerHelper.TriggerAttack(Skill.Master, randomAnimation == null ? string.Empty : randomAnimation.Clip);
            Skill.Master.ServerAnimation.SetCurrentAnimationPartner(Skill.Data.Target, true);
        }

        public override BrainInstruction OnCasting()
        {
            // Reach is checked again on each call because the target may have died or moved, and
            // the skill stops if so.
            if (Skill.CheckReachTarget(Skill.Data, true) != Skill.MovementNeedEn.NoNeed) // Target might died
                                                                       return Skill.Stop();
            if (castTime > 0)
            {
                float wait = castTime;
                // castTime is cleared before waiting, so the next call returns null and casting
                // moves on.
                castTime = 0;
                return Skill.Wait(wait);
            }
            return null;
        }

        public override void OnStartEffect()
        {
            // Damage is dealt only to a valid target in reach that has Combat, using the same
            // factor as ApproximatelyTotalDamage.
            if (!Skill.Data.Target.IsValid())
                return;
            if (Skill.CheckReachTarget(Skill.Data, true) != Skill.MovementNeedEn.NoNeed)
                return;
            Combat comb = Skill.Data.Target.Combat;
            if (comb == null)
                return;
            comb.ReceiveDamage(Skill.Master.Combat, Damage * Attack.GetDamageFactor(Skill.Master));
        }

        public override BrainInstruction OnEffect()
        {
            if (effectTime > 0)
            {
                float wait = effectTime;
                effectTime = 0;
                return Skill.Wait(wait);
            }
            return null;
        }

        public override void OnEnd()
        {
            Skill.Master.ServerAnimation.SetCurrentAnimationPartner(null, false);
        }

        public override string ToString()
        {
            // Shows the base cooldown with one decimal, then the effective range only for ranged
            // attacks, then the damage.
            return string.Format("{0:0.#}s{1} {2}", cooldown, IsRanged ? EffectiveRange.ToString("0.0") : string.Empty, Damage);
        }
    }
}
