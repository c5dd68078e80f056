using Seltalia;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	/// <summary>
	/// Affected units receive factorToReceivedDamage times the damage of attacks from units with
	/// the given unit type.
	/// </summary>
	public class SkillIncreaseReceivedDamageFromUnitsWithUnitType : SkillComponent
	{
		[UnitType, Persist]
		string unitType;

		[Persist]
		float factorToReceivedDamage = 1.5f;

		public override void OnEntityAffected (Entity e)
		{
			if (e.Combat != null) {
				e.Combat.AttackReceived.Register (OnAttackReceived);
			}
		}

		public override void OnEntityUnaffected (Entity e)
		{
			if (e.Combat != null) {
				e.Combat.AttackReceived.Unregister (OnAttackReceived);
			}
		}

		void OnAttackReceived (Combat.DamageData data, Combat defender)
		{
			if (defender == null || data.Attacker == null) return;
			// Only attackers of the unit type deal more damage; all others hit as usual.
			if (!UnitType.HasType (data.Attacker.Entity, unitType)) return;
			data.Damage *= factorToReceivedDamage;
		}
	}
}
