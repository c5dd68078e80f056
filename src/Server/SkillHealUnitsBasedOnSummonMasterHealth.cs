/*
 * Heals each affected unit by a percentage of the max health of the master recorded on this
 * component's own SummonedMonster, and shows the health actually gained as a floating number.
 */
using Seltalia;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillHealUnitsBasedOnSummonMasterHealth : SkillComponent
	{
		[Persist, Description("Percentage of MaxHP of the dying unit")]
		float healAmountPercent = 50;

		public override void OnEntityAffected (Entity e)
		{
			var summoned = Entity.Cmp<SummonedMonster>();
			if (summoned == null || !summoned.Master.IsValid() || summoned.Master.Combat == null) return;

			// Example: a master with MaxHealth 200 and the default 50 gives 200 * 0.5 = 100
			// health.
			var healAmount = summoned.Master.Combat.MaxHealth * (healAmountPercent/100.0f);
			if (healAmount > 0 && e.Combat != null) {
				var beforeHealth = e.Combat.Health;
				e.Combat.Health += healAmount;
				var afterHealth = e.Combat.Health;
				// The number shown is the difference actually applied, and gains of 1 or less show
				// no popup.
				if (afterHealth - beforeHealth > 1) {
					RPopup.FloatingNumberOn(e, afterHealth - beforeHealth, FloatingNumber.Health);
				}
			}
		}
	}
}
