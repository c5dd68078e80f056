/*
 * Charges mana from the SpellManager reached through the entity at casting start, after
 * CouldPerform has confirmed the pool covers ManaCost. A cost of zero or less skips both the check
 * and the payment.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillCostMana : SkillComponent, ISkillCouldPerform, ISkillHasLoca
	{
		[Persist, Synch, Constant]
		[Description("Costs in mana for the owning player to execute this skill.")]
		public float ManaCost = 0.0f;

		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			yield return SkillLocaEffect.Get(SkillLocaPrio.CastingCost, Loca.buff_mana_cost, c.GetDefaultValue<float>("ManaCost"), BuffManipulator.Set, SkillLocaTypeEn.ManaCost);
		} // func

		public LocaContext CouldPerform(Skill.SkillData data)
		{
			if (ManaCost > 0 && Entity.GetManager<SpellManager>().Mana < ManaCost)
				return Loca.casterror_not_enough_mana;

			return LocaContext.Null; // all ok
		} // func

		public override void OnStartCasting()
		{
			if (ManaCost > 0)
				Entity.GetManager<SpellManager>().TryPay(ManaCost);
		} // func
	} // class
} // ns
