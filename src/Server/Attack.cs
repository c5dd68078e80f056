/*
 * Holds an entity's attack stats, which are buffable cooldown, damage and range modifiers plus the
 * default attack skill, and derives values from them. Static helpers read those values and fall
 * back to neutral values when the entity or its Attack is missing. Damage and range are read from
 * components on the skill's entity on each access. A freshly created component subscribes to the
 * buff manager, so that each gained or lost buff pushes the recomputed approximate damage through
 * Dirty_Attack.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	[AutoAddComponent(typeof(Combat))]
	public class Attack : IComponent, IComponentCreationCallback, IValidatableObject
	{
		public Entity Entity { get; private set; }

		[Hidden] [Persist] [Buffable] [Description("Added to the base range of all ranged skills.")] [Additive]
		float rangeBonusAdditive = 0;
		[Hidden] [Persist] [Buffable] [Description("Multiplied to ranged attacks and ranged skill attacks.")] [Multiplicative]
		float rangeFactorMultiplicative = 1;

		[Multiplicative] [Buffable] [Description("Same as 1/CooldownFactor")]
		public float AttackSpeedFactor
		{
			// This is the inverse of CooldownFactor: a cooldown factor of 0.5 reads as attack
			// speed 2, and setting 2 stores 0.5.
			get { return 1 / CooldownFactor; }
			set { CooldownFactor = 1 / value; }
		}

		[Multiplicative][Hidden][Buffable][Persist]
		public float CooldownFactor = 1.0f;

		[Hidden][Buffable][Description("General Damage modificator factor. Used to buff the units DPS.")]
		[Persist]
		[Multiplicative]
		public float DamageFactor = 1.0f;

		/// <summary>
		/// Starts at 1, is buffed additively, and is then multiplied with DamageFactor in
		/// EffectiveDamageFactor.
		/// </summary>
		[Description("Damage modificator factor used by perks which is additive.")][Buffable][Hidden]
		[Persist]
		[Additive]
		float damageFactorPerkBonus = 1.0f;

		[Hidden][HideDamageAmount][Buffable][Persist]
		public Damage BonusAspects;


		[Persist]
		Skill attackSkill;


		[Synch] [Constant] 
		public bool IsRanged
		{
			// A unit counts as ranged only when its default skill reports a positive range; having
			// no skill or no range provider gives 0.
			get { return EffectiveRange > 0; }
		}

		public float EffectiveDamageFactor
		{
			get { return damageFactorPerkBonus*DamageFactor; }
		}


		internal Skill DefaultAttackSkill { get { return attackSkill; } }

		public void InitAttackSkill(Skill e)
		{
			attackSkill = e;
		}

		[Synch]
		public Damage ApproximatelyTotalDamage
		{
			get
			{
				// Prefers the skill that FightActivity is currently using and falls back to the
				// default skill; without a damage provider it returns an empty Damage.
				var fa = Entity.Cmp<FightActivity>();
				var a = (fa != null) ? fa.AttackSkill : null;
				var s = a ?? attackSkill;
				if (s != null)
				{
					var dp = s.Entity.Cmp<ISkillTotalDamageProvider>();
					if (dp != null)
					{
						return dp.ApproximatelyTotalDamage;
					}
				}
				return new Damage();
			}
		}

		public float EffectiveRange
		{
			get
			{
				if (attackSkill != null)
				{
					var rp = attackSkill.Entity.Cmp<ISkillRangeProvider>();
					if(rp != null)
						return rp.EffectiveRange;
				}

				return 0;
			}
		}

		public static float GetCooldownFactor(Entity e)
		{
			return (e != null && e.Attack != null) ? e.Attack.CooldownFactor : 1;
		}

		public static float GetEffectiveRange(Entity e, float baseRange)
		{
			var atc = (e != null) ? e.Attack : null;
			// A zero base range stays zero, so melee skills stay melee. Otherwise the bonus is
			// added before the factor is applied, so base 5, bonus 1 and factor 1.5 give 9.
			if (atc == null || baseRange == 0)
				return baseRange;
			return (baseRange + atc.rangeBonusAdditive) * atc.rangeFactorMultiplicative;
		}

		public static float GetDamageFactor(Entity e)
		{
			return (e != null && e.Attack != null) ? e.Attack.EffectiveDamageFactor : 1;
		}

		public void OnEndCreate(bool isNewCreated)
		{
			// Only a freshly created component registers; on a load nothing is registered here.
			if (isNewCreated)
			{
				var bc = Entity.CmpOrAdd<BuffManager>();
				bc.OnLostBuff.Register(UpdateStats);
				bc.OnGotBuff.Register(UpdateStats);
			}
		}


		public void UpdateStats()
		{
			// Recomputes the damage on each call and hands it to Dirty_Attack together with this
			// component.
			Dirty_Attack.ApproximatelyTotalDamage(this, ApproximatelyTotalDamage);
		}
	}
}
