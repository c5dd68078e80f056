/*
 * Shows or hides named attachments depending on the target's health fraction. OnDamage reads
 * current and maximum health from a CombatClient if there is one, and otherwise from NOMClient
 * stats. It divides them and passes the fraction to HealthChange. HealthChange toggles each entry
 * through the AssetLinkAttachements component that EvilAwake fetches. EvilAwake applies a fraction
 * of 1, so attachments start in their full-health state.
 */
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Add this to an object with AssetLinkAttachement and active / deactiveate based on health changes
	/// </summary>
	public class HealthBasedAttachments : EvilBehaviour, IOnDamageReactor
	{
		AssetLinkAttachements attachments;

		[System.Serializable]
		public struct HealthBasedAttachment
		{
			public string attachId;
			public float minHealth; 
			public float maxHealth;
		}

		public HealthBasedAttachment[] healthBased = new HealthBasedAttachment[0];
		
		void IOnDamageReactor.OnDamage (OnCombatDamageArgs a)
		{
			float health = 0.0f, maxHealth = 0.0f;
			var combat = a.target.GetComponent<CombatClient>();
			if (null == combat)
			{
				health = NOMClient.Instance.GetValue<float> (a.target, (ushort)SystemStat.Health);
				maxHealth = NOMClient.Instance.GetValue<float> (a.target, (ushort)SystemStat.MaxHealth);
			}
			else
			{
				health = combat.Health;
				maxHealth = combat.MaxHealth;
			}
			// A zero maximum gives 0 instead of dividing by zero. Example: 30 of 120 gives 0.25.
			var percent = maxHealth != 0.0f ? health / maxHealth : 0.0f;
			HealthChange(percent);
		}
	
		protected override void EvilAwake ()
		{
			base.EvilAwake();
			attachments = gameObject.GetComponent<AssetLinkAttachements>();
			HealthChange(1.0f);
		}

		void HealthChange (float to)
		{
			for (var i = 0; i < healthBased.Length; i++)
			{
				var attachD = healthBased[i];
				// Both bounds are inclusive. With minHealth 0 and maxHealth 0.5, a fraction of 0.5
				// activates the attachment and 0.51 deactivates it.
				if (to < attachD.minHealth || to > attachD.maxHealth)
				{
					attachments.Deactivate(attachD.attachId);
				}
				else
				{
					attachments.Activate(attachD.attachId);
				}
			}
		}

		[Seltalia.Shared.RPCTarget]
		static void ReceiveCombatDamage (GameObject target, GameObject attacker, float damage, bool isCrit)
		{
			// Passes the remote damage on as an "OnCombatDamage" message on the target.
			// DontRequireReceiver avoids an error when nothing there handles it.
			target.SendMessage("OnCombatDamage", new OnCombatDamageArgs(){target = target, attacker = attacker, damage = damage, isCrit = isCrit}, SendMessageOptions.DontRequireReceiver);
		}
	}
}
