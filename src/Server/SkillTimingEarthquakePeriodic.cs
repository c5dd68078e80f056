/*
 * Runs a periodic earthquake. On each effect step, every affected entity takes scaled damage and a
 * small knockback from the skill position. The skill then waits and repeats until the counter set
 * at effect start runs out. It reports a total-damage estimate, uses the effect duration as its
 * cooldown and reports no remaining cooldown.
 */
using System.Linq;
using Seltalia;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillTimingEarthquakePeriodic : SkillTimingBase, ISkillCooldownProvider, ISkillTotalDamageProvider
	{
		[Persist]
		private float effectEverySeconds = 10f;

		[Persist]
		private int amountOfDamageEvents = 3;

		[Persist]
		private Damage damage;

		[Persist, Hidden]
		private int currentAmountOfDamageEvents;

		/// <summary>
		/// Counts amountOfDamageEvents + 1 hits because OnEffect hits once more after the counter
		/// reaches zero; e.g. 3 events give 4 hits.
		/// </summary>
		Damage ISkillTotalDamageProvider.ApproximatelyTotalDamage  { get { return damage * (Attack.GetDamageFactor(Skill.Master) * (amountOfDamageEvents + 1)); } }

		float ISkillCooldownProvider.EffectiveCooldown { get { return amountOfDamageEvents * effectEverySeconds * Attack.GetCooldownFactor(Skill.Master); } }

		float ISkillCooldownProvider.CooldownRemaining { get { return 0; } }

		public override void OnStartEffect()
		{
			currentAmountOfDamageEvents = amountOfDamageEvents;
		}

		public override BrainInstruction OnEffect()
		{
			DoIt();

			if (currentAmountOfDamageEvents > 0)
			{
				currentAmountOfDamageEvents--;
				// The wait is scaled by the same cooldown factor used in EffectiveCooldown.
				return Skill.Wait(effectEverySeconds * Attack.GetCooldownFactor(Skill.Master));
			} // if

			return null;
		}

		private void DoIt()
		{
			if (Skill.affectedEntities == null) return;

			// Iterates over a snapshot, so damage handlers that change affectedEntities do not
			// break the loop.
			foreach (Entity entity in Skill.affectedEntities.ToArray())
			{
				if (entity.Combat != null)
					entity.Combat.ReceiveDamage(Skill.Master.Combat, damage * Attack.GetDamageFactor(Skill.Master));

				ServerNavAgent agent = entity.Cmp<ServerNavAgent>();
				if (agent != null)
					agent.Knockback(Skill.Data.Position, 0.1f, 0);
			} // foreach
		}
	} // class
} // ns
