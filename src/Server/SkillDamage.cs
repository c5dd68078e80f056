/*
 * Each hit is scaled by the caster's damage factor at the moment it lands. Targets other than the
 * main target take nonPrimaryDamage, which OnStartCasting precomputes, so casting must start
 * before entities are affected. Subclasses change how a hit lands by overriding Deal.
 */
namespace Seltalia.Server
{
	using System;
	using System.Collections.Generic;
	using Seltalia.Server;
	using Seltalia.Shared;

	/// <summary>
	/// Skill that deals a single damage amount to all affected entites.
	/// </summary>
	[EvilRequireComponent(typeof(SkillEntitySelector))]
	public class SkillDamage : SkillComponent, ISkillTotalDamageProvider, ISkillHasLoca
	{
		[Persist]
		protected Damage damage;

		/// <summary>
		/// Not persisted; only set once OnStartCasting has run.
		/// </summary>
		[NonSerialized]
		protected Damage nonPrimaryDamage;

		[Persist, Description("Multiplicator that is applied to damage value for all targets but the skill's main target")]
		private float nonPrimaryFactor = 1.0f;


		#region Loca
		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			yield return SkillLocaEffect.GetDamage(Loca.buff_damage_factor, ComponentUtilsServer.GetDefaultValue<Damage>(c, "Damage"));
		}
		#endregion


		/// <summary>
		/// Rating estimate uses base damage and damage factor only, ignoring nonPrimaryFactor.
		/// </summary>
		Damage ISkillTotalDamageProvider.ApproximatelyTotalDamage
		{
			get { return this.damage * Attack.GetDamageFactor(this.Skill.Master); }
		}

		public override void OnStartCasting()
		{
			// A factor of 1 reuses the damage as is; e.g. a factor of 0.5 gives secondary targets
			// the damage scaled by 0.5.
			if (this.nonPrimaryFactor == 1.0f)
			{
				this.nonPrimaryDamage = this.damage;
			}
			else
			{
				this.nonPrimaryDamage = this.damage * this.nonPrimaryFactor;
			}
		}

		public override void OnEntityAffected(Entity target)
		{
			if (target.Combat == null)
			{
				return;
			}

			// Invisibility and the Ignored flag only protect the main target; secondary targets
			// are hit regardless.
			if (this.Skill.Data.Target == target)
			{
				if (target.Combat.IsInvisible || (bool)target.Combat.Ignored)
				{
					return;
				}
			}

			Damage dam = target != this.Skill.Data.Target ? this.nonPrimaryDamage : this.damage;
			this.Log("Damaging {0} for {1}", target, dam);
			this.Deal(target, dam);
		}

		protected virtual void Deal(Entity target, Damage dam)
		{
			// The damage factor is read here, per hit, not when casting starts.
			target.Combat.ReceiveDamage(this.Skill.Master.Combat, dam * Attack.GetDamageFactor(this.Skill.Master));
		}
	}
}
