/*
 * Reflects a share of close-combat damage taken by its entity back onto the attacker, with the
 * door's own combat as the damage source.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// Door component that reflects some percent of damage back to attackers in close combat.
	public class DoorReflectDamageWhenHit : IComponent, IComponentCreationCallback, IValidatableObject
	{
		[Persist]
		private float reflectedDamagePercent = 25f;

		public Entity Entity { get; private set; }

		public void OnEndCreate(bool isNewCreated)
		{
			if (isNewCreated)
			{
				this.Entity.Combat.DamageReceived.Register(new Combat.DamageReceivedFn(this.OnDamaged));
			}
		}

		private void OnDamaged(Combat attacker, float amount)
		{
			if (attacker == null || amount <= 0f)
			{
				return;
			}
			if (!this.Entity.Combat.InCloseCombatWith(attacker))
			{
				return;
			}
			// With the default 25 percent, a 40-point hit reflects 40 * 0.01 * 25 = 10. Null
			// attackers, non-positive hits and attackers not in close combat are skipped before
			// this.
			attacker.ReceiveDamage(new Combat.DamageData
			{
				Damage = new Damage
				{
					Amount = amount * 0.01f * this.reflectedDamagePercent
				},
				Attacker = this.Entity.Combat
			});
		}
	}
}
