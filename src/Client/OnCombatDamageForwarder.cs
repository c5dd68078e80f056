using System;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Passes the combat damage its object takes on to listeners elsewhere, such as the skill
	/// effects of a buff on the unit.
	/// </summary>
	public class OnCombatDamageForwarder : MonoBehaviour, IOnDamageReactor
	{
		/// <summary>Raised with the damaged object and the damage.</summary>
		public event Action<GameObject, OnCombatDamageArgs> OnCombatDamageReceived;

		void IOnDamageReactor.OnDamage(OnCombatDamageArgs a)
		{
			if (OnCombatDamageReceived != null)
				OnCombatDamageReceived(gameObject, a);
		}
	}
}
