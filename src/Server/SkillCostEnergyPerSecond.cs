/*
 * Drains energy once per second while the skill's effect runs and blocks the master's energy
 * regeneration for that time. The block is a counted increment keyed on this component and is
 * released in OnEnd. The persisted preventedRegen flag keeps the increment and decrement paired
 * when the effect starts more than once.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillCostEnergyPerSecond : SkillComponent, ISkillHasLoca
	{
		[Persist, Hidden]
		private bool preventedRegen;

		[Persist, Constant]
		[Description("Cost per second while the skill is active.")]
		private float energyCostPerSecond = 1f;

		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			yield return SkillLocaEffect.Get(SkillLocaPrio.CastingCost, Loca.buff_energy_cost_per_second, c.GetDefaultValue<float>("EnergyCostPerSecond"),
											 BuffManipulator.Set, SkillLocaTypeEn.Nothing);
		} // func

		public override void OnStartEffect()
		{
			Assert(this, Skill.Master.Energy != null, "Skill {0} has energy costs per second but its master {1} does not have Energy component.", Skill, Skill.Master);

			if(!preventedRegen)
			{
				Skill.Master.Energy.PreventEnergyRegeneration.Increment(this);
				preventedRegen = true;
			} // if

			// Schedules PayEnergyPerSecond on the skill's thought at one-second intervals.
			Skill.Thought.Every(1.0f).Do(PayEnergyPerSecond).Quiet();
        } // func

		private BrainInstruction PayEnergyPerSecond()
		{
			// Stops the skill as soon as the master cannot pay a full tick.
			if(!Skill.Master.Energy.TryUseEnergy(energyCostPerSecond))
				return Skill.Stop();

			return null;
		} // func

		public override void OnEnd()
		{
			if(preventedRegen)
				Skill.Master.Energy.PreventEnergyRegeneration.Decrement(this);

			preventedRegen = false;
		} // func
	} // class
} // ns
