/*
 * Applies the fixed amount as true damage, credited to the caster's Combat. The reported total is
 * that amount alone, without the caster's damage factor.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using Seltalia.Server;
	using Seltalia.Shared;

	/// <summary>
	/// Skill that deals a single damage amount to all affected entites.
	/// </summary>
	[EvilRequireComponent(typeof(SkillEntitySelector))]
	public class SkillTrueDamage : SkillComponent, ISkillTotalDamageProvider, ISkillHasLoca
	{
		[Persist]
		private float amount;


		#region Loca
		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			// Loca shows the raw Amount under the damage label with no type.
			yield return SkillLocaEffect.Get(SkillLocaPrio.Damage, Loca.buff_damage_factor, ComponentUtilsServer.GetDefaultValue<float>(c, "Amount"), BuffManipulator.Set, SkillLocaTypeEn.Nothing);
		}
		#endregion


		Damage ISkillTotalDamageProvider.ApproximatelyTotalDamage
		{
			get { return new Damage() { Amount = this.amount }; }
		}

		public override void OnEntityAffected(Entity target)
		{
			if (target.Combat == null)
			{
				return;
			}

			// Only the main target is skipped when invisible.
			if (this.Skill.Data.Target == target)
			{
				// Unlike SkillDamage, the main target's Ignored flag is not checked here.
				if (target.Combat.IsInvisible)
				{
					return;
				}
			}
			target.Combat.ReceiveDamage(new Combat.DamageData { Attacker = this.Skill.Master.Combat, TrueDamage = this.amount });
		}
	}
}
