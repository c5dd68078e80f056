/*
 * Mirrors a unit's server values on the client through [SynchFrom] members and keeps a static list
 * of every living UnitClient. The synced setters store each value and then raise that value's
 * event, so HUD code can react to changes instead of polling. EvilAwake adds the unit to Units,
 * subscribes to its EntityReference and raises OnCreated. EvilDestroy reverses those steps in the
 * same order, then raises OnDestroyed. Owner and region changes come from the EntityReference and
 * are passed on both through per-unit events and through static events.
 */
using System;
using System.Collections.Generic;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Client side of a unit: the values of its server components the HUD shows (health, energy,
	/// speed, names, job, activity) with an event for each change, and the list of all units.
	/// </summary>
	public class UnitClient : EvilBehaviour
	{
		/// <summary>
		/// A unit is in this list from EvilAwake until EvilDestroy; entries can be destroyed Unity
		/// objects, which is why Get checks each one for null.
		/// </summary>
		public static readonly List<UnitClient> Units = new List<UnitClient>();

		/// <summary>
		/// These static events fire for any unit, carrying only the unit, so listeners need no
		/// subscription per unit.
		/// </summary>
		public static event Action<UnitClient> OnCreated;
		public static event Action<UnitClient> OnDestroyed;
		public static event Action<UnitClient> OnOwnerChanged;
		public static event Action<UnitClient> OnRegionChanged;

		public event Action<UnitClient> HealthChanged;
		public event Action<UnitClient> MaxHealthChanged;
		public event Action<UnitClient> EnergyChanged;
		public event Action<UnitClient> MaxEnergyChanged;
		public event Action<UnitClient> MaxSpeedChanged;
		public event Action OnNameSuffixChanged;
		public event Action<UnitClient, ActivityInfo, ActivityInfo> ActivityChanged;
		public event Action<EvilTerrain> OnUnitRegionChanged;

		/// <summary>Where the unit's icon stands among others in lists; lower comes first.</summary>
		public int multiSelectOrder;

		float health;
		float maxHealth;
		float energy;
		float maxEnergy;
		float maxSpeed;
		Loca.Entry nameSuffix;
		ActivityInfo activityInfo;
		Sprite iconSprite;
		string iconName;
		EntityReference entityRef;

		/// <summary>Raised when the server reports the unit dead.</summary>
		public event Action<UnitClient> OnDied;

		/// <summary>The small portrait for lists and slots; the normal icon when none is set.</summary>
		public Sprite iconSmall
		{
			// A small sprite set in the inspector wins; otherwise the lazily loaded normal icon is
			// used, which may itself be null.
			get { return iconSmallSprite != null ? iconSmallSprite : icon; }
			set { iconSmallSprite = value; }
		}
		[SerializeField] Sprite iconSmallSprite;

		bool isAlive;
		[SynchFrom(0xe153, false)] public bool IsAlive
		{
			get { return isAlive; }
			private set
			{
				// OnDied fires only on a change from alive to dead; since isAlive starts false, a
				// unit whose first synced value is already false never raises it.
				bool died = isAlive && !value;
				isAlive = value;
				if (died && OnDied != null)
					OnDied(this);
			}
		}
		[SynchFrom(19362, false)] Loca.EntryV name;
		[SynchFrom(42873, false)] public HeroicPerkClient HeroicPerk { get; private set; }
		[SynchFrom(32054, false)] public Loca.EntryP<Loca.ResearchLevel> TypeName;
		[SynchFrom(49242, false)] public Loca.Entry Description;
		[SynchFrom(0x628d, false)] public bool HasJob { get; private set; }
		[SynchFrom(43493, false)] public Loca.Entry JobTitle;
		[SynchFrom(28105, false)] public Loca.Entry JobDescription;
		[SynchFrom(35452, false)] public float PointsPerMinutePerkBonusFactor { get; private set; }

		/// <summary>
		/// Same synch id as SystemStat.Health.
		/// </summary>
		[SynchFrom(51862, false)]
		public float Health
		{
			get { return health; }
			// Every synced write raises HealthChanged, even when the value is unchanged; the other
			// stat setters below behave the same way.
			private set { health = value; Raise(HealthChanged); }
		}

		[SynchFrom(36454, false)]
		public float MaxHealth
		{
			get { return maxHealth; }
			private set { maxHealth = value; Raise(MaxHealthChanged); }
		}

		/// <summary>Health as shown: rounded up, so a living unit never shows 0.</summary>
		public int NiceHealth { get { return Mathf.CeilToInt(health); } }

		[SynchFrom(0xe10, false)]
		public float Energy
		{
			get { return energy; }
			private set { energy = value; Raise(EnergyChanged); }
		}

		[SynchFrom(41214, false)]
		public float MaxEnergy
		{
			get { return maxEnergy; }
			private set { maxEnergy = value; Raise(MaxEnergyChanged); }
		}

		[SynchFrom(5648, false)]
		public float MaxSpeed
		{
			get { return maxSpeed; }
			private set { maxSpeed = value; Raise(MaxSpeedChanged); }
		}

		/// <summary>
		/// Write-only: the suffix is read only through FullName.
		/// </summary>
		[SynchFrom(28051, false)]
		Loca.Entry NameSuffix
		{
			set
			{
				nameSuffix = value;
				if (OnNameSuffixChanged != null)
					OnNameSuffixChanged();
			}
		}

		[SynchFrom(40085, false)]
		public ActivityInfo ActivityInfo
		{
			get { return activityInfo; }
			private set
			{
				// The previous value is kept so ActivityChanged handlers receive both the old and
				// the new ActivityInfo.
				var old = activityInfo;
				activityInfo = value;
				if (ActivityChanged != null)
					ActivityChanged(this, old, value);
			}
		}

		[SynchFrom(3547, false)]
		string Icon
		{
			// A new name drops the cached sprite, so the icon getter loads the new one on its next
			// read.
			set { iconName = value; iconSprite = null; }
		}

		public Sprite icon
		{
			get
			{
				if (iconSprite == null && !string.IsNullOrEmpty(iconName))
					iconSprite = EvilUI.LoadSprite(iconName);
				return iconSprite;
			}
		}

		public bool HasName { get { return !string.IsNullOrEmpty(name.id); } }

		/// <summary>The unit's own name, without suffix.</summary>
		public string Name { get { return LocaManager.Get(name); } }

		/// <summary>The unit's name with its suffix; a unit without a name shows its type.</summary>
		public string FullName
		{
			get
			{
				if (!HasName)
					return LocaManager.Get(TypeName, gameObject);
				// The suffix is appended after a space only when its id is set.
				return string.IsNullOrEmpty(nameSuffix.id) ? Name : Name + " " + LocaManager.Get(nameSuffix);
			}
		}

		/// <summary>
		/// Without an EntityReference, the owner is taken from OwnerClient.
		/// </summary>
		public OwnerEn Owner { get { return entityRef != null ? entityRef.Owner : OwnerClient.Get(this); } }

		void Raise(Action<UnitClient> handler)
		{
			if (handler != null)
				handler(this);
		}

		protected override void EvilAwake()
		{
			base.EvilAwake();
			entityRef = GetComponent<EntityReference>();
			Units.Add(this);
			if (entityRef != null)
			{
				// These handlers are removed again in EvilDestroy, so the entity's events no
				// longer reach a destroyed unit.
				entityRef.OwnerChanged += EntityOwnerChanged;
				entityRef.RegionChanged += EntityRegionChanged;
			}
			Raise(OnCreated);
		}

		protected override void EvilDestroy()
		{
			Units.Remove(this);
			if (entityRef != null)
			{
				entityRef.OwnerChanged -= EntityOwnerChanged;
				entityRef.RegionChanged -= EntityRegionChanged;
			}
			Raise(OnDestroyed);
			base.EvilDestroy();
		}

		void EntityOwnerChanged(EntityReference sender, OwnerEn oldOwner, OwnerEn newOwner)
		{
			Raise(OnOwnerChanged);
		}

		void EntityRegionChanged(EntityReference sender, EvilTerrain region)
		{
			// The instance event receives the new region; the static OnRegionChanged follows and
			// carries only the unit.
			if (OnUnitRegionChanged != null)
				OnUnitRegionChanged(region);
			Raise(OnRegionChanged);
		}

		/// <summary>The units of the owner.</summary>
		public static IEnumerable<UnitClient> Get(OwnerEn owner)
		{
			// This is a lazy iterator that reads Units by index while it is enumerated, so the
			// owner check uses each unit's owner at that moment.
			for (int i = 0; i < Units.Count; i++)
				if (Units[i] != null && Units[i].Owner == owner)
					yield return Units[i];
		}

		/// <summary>Sends the order to each of the own units that takes orders.</summary>
		public static void TrySendOrder(List<GameObject> units, OrderType type, Pos place, GameObject target, bool queue)
		{
			// Null entries, objects without UnitClient and objects not owned by the local player
			// are skipped; each remaining unit gets its own SetOrder call with the same place,
			// target and queue flag.
			for (int i = 0; i < units.Count; i++)
				if (units[i] != null && units[i].GetComponent<UnitClient>() != null && OwnerClient.Get(units[i]) == OwnerClient.Myself)
					RRtsControlledActivity.SetOrder(units[i], type, place, target, queue);
		}
	}
}
