/*
 * Charges the master's energy once per execution, either at casting start or at effect start when
 * payEnergyOnEffect is set. CouldPerform checks beforehand that enough energy remains.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillCostEnergy : SkillComponent, ISkillCouldPerform, ISkillHasLoca
	{
		[Persist, Synch, Constant]
		[Description("Costs in energy to execute this skill.")]
		public float EnergyCost = 0.0f;

		[Persist]
		private bool payEnergyOnEffect = false; // We want to pay the energy when the actual effect starts

		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			yield return SkillLocaEffect.Get(SkillLocaPrio.CastingCost, Loca.buff_energy_cost, c.GetDefaultValue<float>("EnergyCost"), BuffManipulator.Set, SkillLocaTypeEn.EnergyCost);
		} // func

		public LocaContext CouldPerform(Skill.SkillData data)
		{
			if (EnergyCost > 0 )
			{
				// A positive cost on a caster without an Energy component is reported as a
				// configuration failure, not as a normal cast error.
				if (Skill.Master.Energy == null)
				{
					Fail(this, "Skill {0} needs energy, but caster {1} does not have Energy component.", this, Skill.Master);
					return Loca.internal_error;
				}

				if (Skill.Master.Energy.Remaining < EnergyCost)
					return Loca.casterror_not_enough_energy;
			}

			return LocaContext.Null; // all ok
		} // func

		public override void OnStartCasting()
		{
			// The result of TryUseEnergy is not checked here; only the effect-time payment stops
			// the skill when the charge fails.
			if (!payEnergyOnEffect  && EnergyCost > 0 && Skill.Master.Energy != null)
				Skill.Master.Energy.TryUseEnergy(EnergyCost);
		} // func

		public override void OnStartEffect()
		{
			// When paying at effect time, a failed charge stops the skill's thought.
			if (payEnergyOnEffect  && EnergyCost > 0 && Skill.Master.Energy != null 
				&& !Skill.Master.Energy.TryUseEnergy(EnergyCost))
				Skill.Thought.Stop();
		} // func
	} // class
} // ns
