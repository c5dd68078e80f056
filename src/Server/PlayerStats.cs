namespace Seltalia.Server
{
	using System;
	using Seltalia.Shared;

	/// <summary>
	/// Just contains simple player stats.
	/// </summary>
	public class PlayerStats : ManagerComponent<PlayerStats>, IComponentCreationCallback, IComponentEntityPriorized
	{
		#region Constants

		[Persist]
		[Synch]
		[ExpectedSceneChanged]
		private string playerName;

		[Synch]
		[Persist]
		[ExpectedSceneChanged]
		private AllianceEn alliance;

		[Persist]
		[Hidden]
		[Synch]
		[Constant]
		private PlayerFaction currentFaction;

		[Persist]
		[Synch]
		[Constant]
		[ExpectedSceneChanged]
		private SharedColor color;

		[Synch]
		[Constant]
		[Persist]
		[ExpectedSceneChanged]
		private int playerColorIndex;

		/// <summary>
		/// Persisted but not synchronized; the client learns the value through
		/// REvilInputManager.BlockDigging.
		/// </summary>
		[Persist]
		private bool isDiggingBlocked;

		/// <summary>
		/// Used for migration only in 4.0.7b / 4.0.9
		/// </summary>
		[Hidden]
		[Persist]
		[Description("Just for checking an later auto-migrating")]
		private string colorPresetHint;

		[Persist]
		[Synch]
		[Constant]
		[ExpectedSceneChanged]
		private bool evil;

		/// <summary>
		/// The flag to use for the player. Index in the ConstantsClient.FlagTextures - list.
		/// -1 means 'owner-id modulo list length'
		/// </summary>
		[Constant]
		[Synch]
		[Persist]
		[ExpectedSceneChanged]
		[Description("The flag to use for the player. Index in the ConstantsClient.FlagTextures - list. -1 means 'owner-id modulo list length'")]
		private int flagIndex = -1;

		[Persist]
		[Hidden]
		[Synch]
		private bool alive = true;

		[Synch]
		[Hidden]
		[Persist]
		private int tier = 1;

		/// <summary>
		/// Timestamp when we upgraded to the current tier
		/// </summary>
		[Hidden]
		[Persist]
		[Description("Timestamp when we upgraded to the current tier")]
		private float tierUpgradeTime;

		[Hidden]
		[Persist]
		[Synch]
		private float victoryPoints;

		/// <summary>
		/// Synchronized but not persisted, so it is not restored from a save.
		/// </summary>
		[Synch]
		private Pos throneRoomPosition;

		/// <summary>
		/// Additive, so buffs add to this base. The multiplicative factors below start at 1.0, the
		/// neutral value for multiplication.
		/// </summary>
		[Persist]
		[Hidden]
		[Buffable]
		[Additive]
		public float HospitalHealingBaseHealthPerSecond = 1.0f;

		[Hidden]
		[Buffable]
		[Multiplicative]
		[Persist]
		public float ArenaUpgradeSpeedFactor = 1.0f;

		[Multiplicative]
		[Persist]
		[Hidden]
		[Buffable]
		public float ArenaBoredomSpeedFactor = 1.0f;

		[Hidden]
		[Multiplicative]
		[Buffable]
		[Persist]
		public float EvilShrineSpeedFactor = 1.0f;

		[Buffable]
		[Multiplicative]
		[Hidden]
		[Persist]
		public float ArmorySpeedFactor = 1.0f;

		[Multiplicative]
		[Hidden]
		[Persist]
		[Buffable]
		public float GlobalXpFactor = 1.0f;

		[Persist]
		[Hidden]
		[Buffable]
		[Multiplicative]
		public float WorshipSpeedFactor = 1.0f;

		[Hidden]
		[Buffable]
		[Multiplicative]
		[Persist]
		public float RestingSpeedFactor = 1.0f;

		/// <summary>
		/// This factors affects (including, not replacing) the values selected in <see cref="RestingSpeedFactor"/> and <see cref="WorshipSpeedFactor"/>
		/// as well as the guarding' health generation.
		/// </summary>
		[Persist]
		[Hidden]
		[Buffable]
		[Multiplicative]
		public float GlobalWorshipOrRestingGenerationGuardingFactor = 1.0f;

		#endregion Constants

		#region Properties

		/// <summary>
		/// Gets whether the player is alive, that means he can still make a turn...
		/// this can only turn false once for a player.
		/// </summary>
		public bool Alive
		{
			get
			{
				return this.alive;
			}

			set
			{
				ServerUtils.Set(this, 36061, ref this.alive, value);
			}
		}

		/// <summary>
		/// Writes the field directly, with no TierChanged event and no dirty marking, for setting
		/// the starting tier.
		/// </summary>
		public void _SetTierInit(int tier)
		{
			this.tier = tier;
		}

		/// <summary>
		/// Gets the player tier.
		/// </summary>
		public int Tier
		{
			get
			{
				return this.tier;
			}

			private set
			{
				// The event is raised before the value is marked dirty.
				this.tier = value;
				this.TierChanged.Raise(this.tier);
				Dirty_PlayerStats.Tier(this, this.tier);
			}
		}

		/// <summary>
		/// Gets the event registrar for when the tier has changed.
		/// </summary>
		public EventRegistrar<Action<int>, int> TierChanged
		{
			get
			{
				return new EventRegistrar<Action<int>, int>(this, "TierChanged");
			}
		}

		/// <summary>
		/// Gets the time the player upgraded to the current tier.
		/// </summary>
		public float TierUpgradeTime
		{
			get
			{
				return this.tierUpgradeTime;
			}

			private set
			{
				this.tierUpgradeTime = value;
			}
		}

		/// <summary>
		/// Gets the victory points that where collected in the match so far.
		/// </summary>
		public float VicotryPoints
		{
			get
			{
				return this.victoryPoints;
			}

			set
			{
				// Raises the event and marks the value dirty even when it is unchanged.
				this.victoryPoints = value;
				this.VictoryPointsChanged.Raise(this);
				Dirty_PlayerStats.VictoryPoints(this, this.victoryPoints);
			}
		}

		EntityCreationPriority IComponentEntityPriorized.EntityConstructionPriority
		{
			get
			{
				return EntityCreationPriority.PlayerStats;
			}
		}

		public string PlayerName
		{
			get
			{
				return this.playerName;
			}

			set
			{
				this.playerName = value;
				Dirty_PlayerStats.PlayerName(this, this.playerName);
			}
		}

		/// <summary>
		/// Get the victory points changed event.
		/// </summary>
		public EventRegistrar<EventManager.SenderOnly<PlayerStats>, PlayerStats> VictoryPointsChanged
		{
			get
			{
				return new EventRegistrar<EventManager.SenderOnly<PlayerStats>, PlayerStats>(this, "VictoryPointsChanged");
			}
		}

		/// <summary>
		/// The alliance the player had chosen for this round.
		/// </summary>
		public AllianceEn Alliance
		{
			get
			{
				return this.alliance;
			}

			set
			{
				this.alliance = value;
				Dirty_PlayerStats.Alliance(this, this.alliance);
			}
		}

		/// <summary>
		/// It may rarely happen that you have to access the currentFaction directly
		/// because it automatically resolves PlayerFaction.Random
		/// </summary>
		public PlayerFaction CurrentFaction
		{
			get
			{
				return this.currentFaction;
			}

			set
			{
				// Only concrete factions are accepted. This setter marks nothing dirty.
				this.Assert(value != PlayerFaction.Any && value != PlayerFaction.Random, "You may not call PlayerStats.SetCurrentFaction with PlayerFaction.Any or PlayerFaction.Random...");
				this.currentFaction = value;
			}
		}

		/// <summary>
		/// The index of the corresponding entry in the ConstantsClient list of player colors.
		/// </summary>
		public int PlayerColorIndex
		{
			get
			{
				return this.playerColorIndex;
			}

			set
			{
				ServerUtils.Set(this, 9075, ref this.playerColorIndex, value);
			}
		}

		/// <summary>
		/// Can be used when the player isn't allowed to dig anymore.
		/// </summary>
		public bool IsDiggingBlocked
		{
			get
			{
				return this.isDiggingBlocked;
			}

			set
			{
				this.isDiggingBlocked = value;
				REvilInputManager.BlockDigging(this.Entity.Owner, this.isDiggingBlocked);
			}
		}

		/// <summary>
		/// Gets and sets the evil flag.
		/// </summary>
		public bool Evil
		{
			get
			{
				return this.evil;
			}

			set
			{
				ServerUtils.Set(this, 64388, ref this.evil, value);
			}
		}

		/// <summary>
		/// Gets and sets the position of the throne room.
		/// </summary>
		public Pos ThroneRoomPosition
		{
			get
			{
				return this.throneRoomPosition;
			}

			set
			{
				this.throneRoomPosition = value;
				// Marked dirty through NOMServer directly rather than through a Dirty_PlayerStats
				// call.
				NOMServer.Instance.SetDirty(this, 42588, value);
			}
		}
		#endregion Properties

		#region Methods

		public void OnEndCreate(bool isNewCreated)
		{
			// On creation only human owners are sent the digging block; the setter sends it for
			// any owner.
			if (this.Entity.Owner.IsHuman())
			{
				REvilInputManager.BlockDigging(this.Entity.Owner, this.isDiggingBlocked);
			}

			SceneInfo info = ServerUtils.CurrentSceneInfo;

			// Due to RTS UI v5 we have to ensure that players have the RTSSelectionManager
			// by default.
			if (info.SaveVersion < 5)
			{
				this.Entity.CmpOrAdd<RTSSelectionManager>();
			}
		}

		/// <summary>
		/// Sets this players Tier to a new value.
		/// </summary>
		/// <param name="tier">The upgraded to tier.</param>
		public void UpgradeToTier(int tier)
		{
			// The new tier must be strictly higher than the current one.
			this.Assert(tier > this.Tier, "Tier upgrade to {0}, but we're already at {1}");
			this.Tier = tier;
			// Set after Tier, so TierChanged handlers still read the previous TierUpgradeTime.
			this.TierUpgradeTime = AI.Time;

			// Every other owner's NotificationManager gets the notification with this entity as
			// target.
			NotificationManager.NotifyAllExcept(this.Entity.Owner, NotificationType.EnemyDungeonlevel, this.Entity);
		}

		[RPCTarget]
		private static void DoUpgradeFromMenu(Entity target, string upgradeId)
		{
			// A null target ends the call without any upgrade.
			if (target == null)
			{
				return;
			}

			// If any component returns a Valid result for this id, that result is shown as a popup
			// and no component is upgraded.
			foreach (IUpgrade iu in target.CmpList<IUpgrade>())
			{
				var lc = iu.CanUpgrade(upgradeId);
				if (lc.Valid)
				{
					RPopup.Add(target.Owner, lc);
					return;
				}
			}

			// Reached only when no component returned Valid. Every component then gets the same
			// id.
			foreach (IUpgrade iu in target.CmpList<IUpgrade>())
			{
				iu.Upgrade(upgradeId);
			}
		}

		public static AllianceEn GetAlliance(Entity entity)
		{
			var ps = entity.GetManager<PlayerStats>(false);
			// An entity without a PlayerStats manager counts as AllianceEn.None.
			return ps == null ? AllianceEn.None : ps.Alliance;
		}

		public static AllianceEn GetAlliance(OwnerEn owner)
		{
			var ps = PlayerStats.GetInstance(owner, false);
			// The same holds for an owner without a PlayerStats instance.
			return ps == null ? AllianceEn.None : ps.Alliance;
		}
		#endregion Methods
	}
}
