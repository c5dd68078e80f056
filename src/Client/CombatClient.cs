using System;
using Seltalia.Shared;

namespace Seltalia.Client
{
	/// <summary>Client side of the server's Combat and Attack components: the values the HUD shows.</summary>
	public class CombatClient : EvilBehaviour
	{
		float armor;
		Damage approximatelyTotalDamage;

		public event Action OnArmorChanged;
		public event Action OnApproximatelyTotalDamageChanged;

		[SynchFrom(0xe153, false)] public bool Alive { get; private set; }
		float health;
		float maxHealth;

		/// <summary>Raised when the health or the maximum health changed.</summary>
		public event Action OnHealthChanged;

		[SynchFrom(51862, false)]
		public float Health
		{
			get { return health; }
			private set
			{
				health = value;
				if (OnHealthChanged != null)
					OnHealthChanged();
			}
		}

		[SynchFrom(36454, false)]
		public float MaxHealth
		{
			get { return maxHealth; }
			private set
			{
				maxHealth = value;
				if (OnHealthChanged != null)
					OnHealthChanged();
			}
		}
		[SynchFrom(36640, false)] public Aspect Vulnerabilities { get; private set; }

		[SynchFrom(43461, false)]
		public float Armor
		{
			get { return armor; }
			private set
			{
				armor = value;
				if (OnArmorChanged != null)
					OnArmorChanged();
			}
		}

		/// <summary>The damage of the unit's attack, as the server estimates it.</summary>
		[SynchFrom(31320, false)]
		public Damage ApproximatelyTotalDamage
		{
			get { return approximatelyTotalDamage; }
			private set
			{
				approximatelyTotalDamage = value;
				if (OnApproximatelyTotalDamageChanged != null)
					OnApproximatelyTotalDamageChanged();
			}
		}
	}
}
