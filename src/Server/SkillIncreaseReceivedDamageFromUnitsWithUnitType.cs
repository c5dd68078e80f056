using Seltalia;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	/// <summary>
	/// Despite the name, the registered handler never scales damage; it drops every attack from
	/// anyone the defender is not in close combat with.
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
			// Only attackers in close combat with the defender get through; ranged or distant hits
			// are ignored.
			if (defender.InCloseCombatWith (data.Attacker)) return;
			data.IgnoreAttack = true;
		}
	}
}
