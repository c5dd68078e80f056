/*
 * Holds one player's stats on the client: resources, tier, evilness, victory points, colour, flag,
 * alliance and monster respawn data are set through SynchFrom-marked fields, properties and
 * handlers, and each handler stores the value and raises the matching change event for UI
 * listeners. Every enabled instance is kept in a static list, so GetPlayerStatsClientOfOwner can
 * find a player's stats by owner. On prefab init the per-type unit count array is sized from
 * monsterTypes and connection state is read from the network client's player slots, and each
 * EvilUpdate then recounts enabled units per monster type. GetLoca turns the stats into strings
 * for localisation placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Seltalia.Shared;
using Seltalia.Internal.Client;
namespace Seltalia.Client
{
	public class PlayerStatsClient :
		ManagerBehaviour<PlayerStatsClient>,
		ILocaProviderGeneric,
		IClientPrefabInit,
		IEvilUpdateBase,
		IEvilUpdateDebug,
		IEvilUpdate,
		ILocaProvider<Seltalia.Shared.Loca.PlayerStatsOverview>
	{
		public event Action OnGoldOrManaChanged;
		public event Action OnEvilnessChanged;
		public event Action OnBeerChanged;
		public event Action OnToolboxesChanged;
		public event Action<PlayerStatsClient> OnVictoryPointsChanged;
		public event Action OnTierChanged;
		public event Action<PlayerStatsClient> OnAliveChanged;
		public event Action MonsterNextRespawnTimeChanged;
		public event Action OnUnitCountChanged;
		public event Action OnToBeSpawnedLaterChanged;
		public event Action StoredSelectionEntriesChanged;

		void IClientPrefabInit.OnClientPrefabInit()
		{
			// counts must have one slot per monsterTypes entry before UpdateCounts runs, because
			// UpdateCounts indexes counts[i] for every type; if monsterTypes changes length later,
			// the array is not resized here.
			counts = new int[monsterTypes.Length];
			UpdateCounts();
			if (Internal.Client.NetworkClient.Instance != null)
			{
				// Owner values start at 1 for the first player slot, so owner 1 maps to slot 0;
				// any owner outside the slot range counts as not connected.
				var idx = (int)Owner - 1;
				if (idx >= 0 && idx < Internal.Client.NetworkClient.Instance.PlayerSlots.Length)
				{
					// A slot with a UniqueID of zero is treated as empty.
					IsPlayerConnected = Internal.Client.NetworkClient.Instance.PlayerSlots[idx].UniqueID != 0;
				}
				else
				{
					IsPlayerConnected = false;
				}
			}
		}

		void IEvilUpdate.EvilUpdate()
		{
			// Recounting every update is what drives OnUnitCountChanged, which fires only when
			// some count actually differs from the stored one.
			UpdateCounts();
		}

		public void PlayerDisconnected()
		{
			IsPlayerConnected = false;
		}

		public bool IsPlayerConnected { get; private set; }

		[NonSerialized, SynchFrom(6792, false, null)]
		public string[] monsterTypes = new string[0];

		private bool alive;

		[SynchFrom(36061)]
		public bool Alive
		{
			get
			{
				return alive;
			}
			private set
			{
				// Unlike Tier, Evilness and VictoryPoints, this setter raises its event only when
				// the value really changes.
				if (alive != value)
				{
					alive = value;
					if (OnAliveChanged != null)
					{
						OnAliveChanged(this);
					}
				}
			}
		}

		/// <summary>
		/// Static registry of enabled instances, filled by OnEvilEnable and emptied by
		/// OnEvilDisable, so it holds only instances that are currently enabled.
		/// </summary>
		static List<PlayerStatsClient> pscCache = new List<PlayerStatsClient>();

		/// <summary>
		/// Scans the registry linearly and returns the first instance with a matching Owner; when
		/// none matches, the assert fails only if assertIfMissing is true, and null is returned
		/// either way.
		/// </summary>
		public static PlayerStatsClient GetPlayerStatsClientOfOwner(UnityEngine.Object context, OwnerEn owner, bool assertIfMissing = true)
		{
			for (int i = 0; i < pscCache.Count; i++)
			{
				if (pscCache[i].Owner == owner)
				{
					return pscCache[i];
				}
			}
			Assert(context, !assertIfMissing, "Could not find PlayerStatsClient for owner: {0}", owner);
			return null;
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			// The assert guards against the same instance being added twice, which would leave a
			// stale entry after one disable.
			Assert(this, !pscCache.Contains(this), "We're already in PlayerStatsClient.pscCache");
			pscCache.Add(this);
		}

		protected override void OnEvilDisable()
		{
			Assert(this, pscCache.Contains(this), "We're not in PlayerStatsClient.pscCache");
			// The instance is removed before base.OnEvilDisable runs, mirroring enable, where it
			// is added after the base call.
			pscCache.Remove(this);
			base.OnEvilDisable();
		}

		private UnityEngine.Color playerColor;

		public UnityEngine.Color PlayerColor
		{
			get
			{
				return playerColor;
			}
		}

		[SynchFrom(9075)]
		private void OnPlayerColorChanged(SharedColor color)
		{
			// Colour comes from one of two sources: non-human owners use the explicit RGBA value
			// here, and human owners ignore it in favour of the palette index below.
			if (!OwnerClient.IsOwnerHuman(OwnerClient.Get(this)))
			{
				playerColor = new UnityEngine.Color(color.r, color.g, color.b, color.a);
			}
		}

		[SynchFrom(8928)]
		private void OnPlayerColorIndexChanged(int index)
		{
			if (OwnerClient.IsOwnerHuman(OwnerClient.Get(this)))
			{
				// The colour is resolved from CurrentFaction as it is when this handler runs, so a
				// later faction change does not update playerColor until the index handler runs
				// again.
				playerColor = ConstantsClient.GetPlayerColor(CurrentFaction, index);
			}
		}

		public float Gold { get; private set; }

		[NonSerialized, SynchFrom(53369, false, null)]
		public float CarryMaxGold;

		[SynchFrom(65168, false, null)]
		private void OnGoldChanged(float oldValue, float newValue)
		{
			// The reduce sound plays only for decreases on this client's own stats; other players'
			// gold changes are silent.
			if (oldValue > newValue && OwnerClient.IsMine(this))
			{
				SoundManager.PlaySound(this.gameObject, "ui_gold_reduce");
			}
			Gold = newValue;
			// OnGoldOrManaChanged is shared by gold, gold capacity, mana and max mana, so
			// listeners must reread all four values.
			if (OnGoldOrManaChanged != null)
			{
				OnGoldOrManaChanged();
			}
		}

		private float goldCapacity;

		public float GoldCapacity
		{
			get
			{
				return goldCapacity;
			}
		}

		[SynchFrom(64234, false, null)]
		public void OnGoldCapacityChanged(float oldValue, float newValue)
		{
			goldCapacity = newValue;
			if (OnGoldOrManaChanged != null)
			{
				OnGoldOrManaChanged();
			}
		}

		private float mana;

		public float Mana
		{
			get
			{
				return mana;
			}
		}

		[SynchFrom(33072, false, null)]
		public void OnManaChanged(float oldValue, float newValue)
		{
			if (oldValue > newValue && OwnerClient.IsMine(this))
			{
				SoundManager.PlaySound(this.gameObject, "ui_mana_reduce");
			}
			mana = newValue;
			if (OnGoldOrManaChanged != null)
			{
				OnGoldOrManaChanged();
			}
		}

		[NonSerialized, SynchFrom(51378, false, null)]
		public float CarryMaxMana;

		private float maxMana;

		public float MaxMana
		{
			get
			{
				return maxMana;
			}
		}

		[SynchFrom(65090, false, null)]
		public void OnMaxManaChanged(float oldValue, float newValue)
		{
			maxMana = newValue;
			if (OnGoldOrManaChanged != null)
			{
				OnGoldOrManaChanged();
			}
		}

		private float beer;

		public float Beer
		{
			get
			{
				return beer;
			}
		}

		[SynchFrom(23137, false, null)]
		private void OnBeer(float oldValue, float newValue)
		{
			beer = newValue;
			if (OnBeerChanged != null)
			{
				OnBeerChanged();
			}
			// The achievement call repeats each time beer is set at or above 200 for the local
			// player, not only on first crossing.
			if (beer >= 200f && UtilsClient.IsLocalPlayer(Owner))
			{
				GlobalPlatformManager.SetAchievement(SteamAchievement.ACH_brewmaster);
			}
		}

		[NonSerialized, SynchFrom(45050, false, null)]
		public float CarryMaxBeer;

		private float totalToolboxes;

		private float reservedToolboxes;

		public float TotalToolboxes
		{
			get
			{
				return totalToolboxes;
			}
		}

		public float ReservedToolboxes
		{
			get
			{
				return reservedToolboxes;
			}
		}

		[SynchFrom(43333, false, null)]
		private void OnTotalToolboxes(float oldValue, float newValue)
		{
			totalToolboxes = newValue;
			if (OnToolboxesChanged != null)
			{
				OnToolboxesChanged();
			}
		}

		[SynchFrom(0x1ed1, false, null)]
		private void OnReservedToolboxes(float oldValue, float newValue)
		{
			reservedToolboxes = newValue;
			if (OnToolboxesChanged != null)
			{
				OnToolboxesChanged();
			}
		}

		public float Toolboxes
		{
			get
			{
				// Reserved toolboxes are subtracted from the total and clamped at zero, e.g. total
				// 3 and reserved 5 gives 0 rather than -2.
				return Mathf.Max(0, totalToolboxes - reservedToolboxes);
			}
		}

		[NonSerialized, SynchFrom(44881, false, null)]
		public float CarryMaxToolbox;

		[NonSerialized, SynchFrom(18172, true, null)]
		public string PlayerName;

		[NonSerialized, SynchFrom(39463)]
		public AllianceEn Alliance;

		[SynchFrom(64388)]
		public bool Evil { get; private set; }

		[NonSerialized, SynchFrom(10323)]
		public PlayerFaction CurrentFaction;

		private int tier;

		[SynchFrom(39890)]
		public int Tier
		{
			get
			{
				return tier;
			}
			set
			{
				// The upgrade sound plays only when the tier rises on own stats, but OnTierChanged
				// fires on every assignment, even with an unchanged value.
				if (value > tier && OwnerClient.IsMine(this))
				{
					SoundManager.PlaySound(this.gameObject, "throneroom_upgrade");
				}
				tier = value;
				if (OnTierChanged != null)
				{
					OnTierChanged();
				}
			}
		}

		private float evilness;

		[SynchFrom(28503, false, null)]
		public float Evilness
		{
			get
			{
				return evilness;
			}
			set
			{
				// Same pattern as Tier: sound only on an increase for own stats, event on every
				// assignment.
				if (value > evilness && OwnerClient.IsMine(this))
				{
					SoundManager.PlaySound(this.gameObject, "ui_evilness_increase");
				}
				evilness = value;
				if (OnEvilnessChanged != null)
				{
					OnEvilnessChanged();
				}
			}
		}

		private float victoryPoints;

		[SynchFrom(33189, false, null)]
		public float VictoryPoints
		{
			get
			{
				return victoryPoints;
			}
			set
			{
				victoryPoints = value;
				if (OnVictoryPointsChanged != null)
				{
					OnVictoryPointsChanged(this);
				}
			}
		}

		[NonSerialized]
		public UnityEngine.Texture flag;

		[SerializeField, SynchFrom(26838)]
		private void OnFlagIndexChanged(int index)
		{
			// With no flag textures configured, flag keeps its previous value.
			if (ConstantsClient.Instance.flagTextures.Length == 0)
			{
				return;
			}
			if (index < 0)
			{
				// A negative index falls back to the owner's enum value, and the modulo wraps any
				// index into range, e.g. 7 textures and index 9 picks texture 2.
				index = (int)OwnerClient.Get(this);
			}
			flag = ConstantsClient.Instance.flagTextures[index % ConstantsClient.Instance.flagTextures.Length];
		}

		[SynchFrom(9545, false, null)]
		private float globalRepsawnTimer;

		[NonSerialized, SynchFrom(44065, false, null)]
		public int currentlyGlobalSpawningType;

		[SynchFrom(25798, false, null)]
		private float[] respawnTimer;

		public float GetRespawnTimer(int index)
		{
			// A non-zero global timer overrides the per-type timers: only the type currently
			// spawning globally gets it, and every other type reports 0; otherwise
			// respawnTimer[index] is read with no bounds check.
			if (globalRepsawnTimer != 0)
			{
				return currentlyGlobalSpawningType != index ? 0 : globalRepsawnTimer;
			}
			return respawnTimer[index];
		}

		[SynchFrom(13497, false, null)]
		private float[] nextRepsawnTime;

		[SynchFrom(342, false, null)]
		private float globalNextRespawnTime;

		public float GetNextRespawnTime(int index)
		{
			// A positive global next-respawn time is returned for every index, before the per-type
			// array is consulted.
			if (globalNextRespawnTime > 0)
			{
				return globalNextRespawnTime;
			}
			// With no per-type array yet, 0 is returned.
			if (nextRepsawnTime == null)
			{
				return 0;
			}
			Assert(index >= 0 && index < nextRepsawnTime.Length, "Wrong index {0} for repsawnTimes list with nextRespawnTimes {1}", index, nextRepsawnTime.Length);
			return nextRepsawnTime[index];
		}

		/// <summary>
		/// Carries the same SynchFrom id as nextRepsawnTime; listeners are notified only when both
		/// old and new lists exist and have equal counts, so a change in list length raises no
		/// event.
		/// </summary>
		[SynchFrom(13497, false, null)]
		private void OnNextRespawnTimeChanged(List<float> o, List<float> n)
		{
			if (MonsterNextRespawnTimeChanged == null || o == null || n == null || o.Count != n.Count)
			{
				return;
			}
			MonsterNextRespawnTimeChanged();
		}

		[SynchFrom(342, false, null)]
		private void OnGlobalNextRespawnTimeChanged(float o, float n)
		{
			// Any change of the global next-respawn time notifies listeners, without the checks
			// made for the per-type list.
			if (MonsterNextRespawnTimeChanged != null)
			{
				MonsterNextRespawnTimeChanged();
			}
		}

		[NonSerialized, SynchFrom(63934, false, null)]
		public Template[] MonsterPrefabs;

		public int MonsterSpawnCount
		{
			get
			{
				// No prefab array counts as zero spawnable monster types.
				return MonsterPrefabs != null ? MonsterPrefabs.Length : 0;
			}
		}

		public static AllianceEn GetAlliance(UnityEngine.GameObject entity)
		{
			OwnerEn owner = OwnerClient.Get(entity);
			// Units owned by AIAngryMonster15 never belong to an alliance, whatever stats instance
			// exists for that owner.
			if (owner == OwnerEn.AIAngryMonster15)
			{
				return AllianceEn.None;
			}
			// Other owners take the alliance of the stats instance looked up through GetInstance,
			// and None if no instance exists.
			PlayerStatsClient psClient = GetInstance(owner);
			return psClient != null ? psClient.Alliance : AllianceEn.None;
		}

		private void UnitCountChanged()
		{
			if (OnUnitCountChanged != null)
			{
				OnUnitCountChanged();
			}
		}

		[NonSerialized, SynchFrom(42588)]
		public Pos ThroneRoomPosition;

		public static Shared.IComponentAccess _EditorFind(OwnerEn owner)
		{
			// Editor lookup: takes the first referenced template owned by owner that has an
			// RPlayerStats component and returns that component, or null when none matches.
			var tpl = TemplateManager._EditorAllReferences()
				.FirstOrDefault(t =>
					t != null &&
					t.Owner == owner &&
					t.Has<RPlayerStats>()
				);

			return
				tpl != null ?
				tpl.Cmp<RPlayerStats>()
				:
				null;
		}

		private int[] counts;

		[SynchFrom(60754, false, null)]
		private Seltalia.Shared.Loca.Entry[] roomNeededToSpawnErrors;

		[SynchFrom(13063, false, null)]
		private string[] roomNeededToSpawn;

		/// <summary>
		/// Returns LocaManager.Translation.Null when nothing blocks spawning the given type,
		/// including when the data is missing, the index is out of range or the entry is empty.
		/// </summary>
		public LocaManager.Translation HasRoomNeededToSpawn(int type)
		{
			if (roomNeededToSpawn == null)
			{
				return LocaManager.Translation.Null;
			}
			if (type < 0 || type >= roomNeededToSpawn.Length)
			{
				return LocaManager.Translation.Null;
			}
			string spawnerType = roomNeededToSpawn[type];
			if (string.IsNullOrEmpty(spawnerType))
			{
				return LocaManager.Translation.Null;
			}
			// The client room type name is the synced name with "Client" appended, e.g. "Foo"
			// becomes "FooClient"; an unknown type is not treated as blocking.
			var roomClientType = TypeUtils.Get(spawnerType + "Client");
			if (roomClientType == null)
			{
				return LocaManager.Translation.Null;
			}
			var rooms = RoomClient.GetMyRooms(roomClientType);
			// Spawning is blocked unless at least one of the player's rooms of that type is a
			// RoomWithWorkstationsClient that has workstations.
			if (!rooms.Any(w => w is RoomWithWorkstationsClient && ((RoomWithWorkstationsClient)w).HasWorkstations))
			{
				// Uses the per-type error entry, or internal_error when the errors array is
				// shorter than the rooms array.
				return (LocaManager.Translation)(type < roomNeededToSpawnErrors.Length ? roomNeededToSpawnErrors[type] : Seltalia.Shared.Loca.internal_error);
			}
			return LocaManager.Translation.Null;
		}

		private int[] _toBeSpawnedLater;

		[SynchFrom(40409, false, null)]
		private int[] toBeSpawnedLater
		{
			get
			{
				return _toBeSpawnedLater;
			}
			// Every assignment raises OnToBeSpawnedLaterChanged, even when the same array is
			// assigned again.
			set
			{
				_toBeSpawnedLater = value;
				if (OnToBeSpawnedLaterChanged != null)
				{
					OnToBeSpawnedLaterChanged();
				}
			}
		}

		public int GetSpawnLaterCount(int type)
		{
			int count = 0;
			// A monster waiting on the global timer counts as one more pending spawn of its type,
			// e.g. queue [2, 0, 2] with global type 2 and the flag set gives 3 for type 2.
			if (useGlobalTimerBeforeSpawn && currentlyGlobalSpawningType == type)
			{
				count++;
			}
			for (int i = 0; i < toBeSpawnedLater.Length; i++)
			{
				if (toBeSpawnedLater[i] == type)
				{
					count++;
				}
			}
			return count;
		}

		[NonSerialized, SynchFrom(24504, false, null)]
		public bool useGlobalTimerBeforeSpawn;

		private void UpdateCounts()
		{
			bool anyChange = false;
			if (monsterTypes != null)
			{
				for (int i = 0; i < monsterTypes.Length; i++)
				{
					// Counts only enabled units of this owner, one entry per monster type.
					int count = UnitTypeClient.CountEnabled(monsterTypes[i], Owner);
					if (count != counts[i])
					{
						counts[i] = count;
						anyChange = true;
					}
				}
			}
			// One notification covers any number of changed types in the same pass.
			if (anyChange)
			{
				UnitCountChanged();
			}
		}

		public string GetLoca(string param)
		{
			// Outside play mode every parameter returns "0", so no runtime managers are touched in
			// the editor.
			if (!UnityEngine.Application.isPlaying)
			{
				return "0";
			}
			if (param == null)
			{
				return null;
			}

			// "UnitCount:" is 10 characters long, so the rest of the parameter is the unit type
			// name, e.g. "UnitCount:Orc" counts enabled "Orc" units for this owner.
			if (param.StartsWith("UnitCount:"))
			{
				var count = UnitTypeClient.CountEnabled(param.Substring(10), OwnerClient.Get(this));
				return count.ToString();
			}
			switch (param)
			{
				case "PlayerGold":
					{
						var amount = Mathf.RoundToInt(Gold);
						return amount.ToString();
					}
				case "PlayerGoldMax":
					{
						var amount = Mathf.RoundToInt(GoldCapacity);
						return amount.ToString();
					}
				case "PlayerMana":
					{
						var amount = Mathf.RoundToInt(Mana);
						return amount.ToString();
					}
				case "PlayerManaMax":
					{
						var amount = Mathf.RoundToInt(MaxMana);
						return amount.ToString();
					}
				case "PlayerWorkshopPoints":
					{
						var amount = Mathf.RoundToInt(TotalToolboxes);
						return amount.ToString();
					}
				case "PlayerWorkshopPointsReserved":
					{
						var amount = Mathf.RoundToInt(ReservedToolboxes);
						return amount.ToString();
					}
				case "PlayerBeer":
					{
						var amount = Mathf.RoundToInt(Beer);
						return amount.ToString();
					}
				case "PlayerBeerMax":
					{
						var amount = Mathf.RoundToInt(Beer);
						return amount.ToString();
					}
				case "PlayerEvilness":
					{
						var evilness = Mathf.RoundToInt(Evilness);
						return evilness.ToString();
					}
				case "PlayerEvilnessNextLevel":
					{
						var evilness = Mathf.RoundToInt(Evilness);
						return evilness.ToString();
					}
				case "PlayerSpiderEggs":
					{
						var amount = Mathf.RoundToInt(TotalToolboxes);
						return amount.ToString();
					}
				case "PlayerSpiderEggsMax":
					{
						var amount = Mathf.RoundToInt(TotalToolboxes);
						return amount.ToString();
					}
				case "PlayerFocusPoints":
					{
						// Focus points come from the global ImpersonateManagerClient instance, not
						// from this player's synced stats.
						var amount = ImpersonateManagerClient.Instance.FocusPoints;
						return amount.ToString();
					}
				case "PlayerFocusPointsMax":
					{
						var amount = ImpersonateManagerClient.Instance.FocusPointsMax;
						return amount.ToString();
					}
				case "PlayerUpkeep":
					{
						// Upkeep is the sum of Salary over this owner's units that have
						// CommonBrainDataClient, and it is returned unrounded, unlike the other
						// values.
						float upkeep = 0f;
						foreach (var u in UnitClient.Get(OwnerClient.Get(this)))
						{
							var bd = u.GetComponent<CommonBrainDataClient>();
							if (bd != null)
							{
								upkeep += bd.Salary;
							}
						}
						return upkeep.ToString();
					}
				case "PlayerNextPayday":
					{
						if (PaydayCounterClient.Blocked)
						{
							return "-:-";
						}

						// Remaining seconds are rounded and formatted as minutes:seconds with
						// two-digit seconds, e.g. 125 gives "2:05".
						int t = Mathf.RoundToInt(PaydayCounterClient.NextPaydayTime - ServerTime.time);
						return (t / 60) + ":" + (t % 60).ToString("D2");
					}
				default:
					// Unknown parameters return null so that other providers or callers can tell
					// the key was not handled.
					return null;
			}
		}

		[NonSerialized, SynchFrom(4263, false, null)]
		public DialogManagerEntry[] DialogLines;

		[NonSerialized, SynchFrom(48067, false, null)]
		public Seltalia.Shared.RTSSelectionEntry[] rtsSelectionEntries;

		[SynchFrom(10050, false, null)]
		public Template[] freeArmoryResearch;

		/// <summary>
		/// Explicit interface implementation that forwards to the _Debug_Updater member.
		/// </summary>
		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater 
		{
			get { return _Debug_Updater; } 
			set { _Debug_Updater = value; } 
		}

		/// <summary>
		/// Carries the same SynchFrom id as rtsSelectionEntries, and it only relays the
		/// notification to StoredSelectionEntriesChanged listeners.
		/// </summary>
		[SynchFrom(48067, false, null)]
		private void OnStoredSelectionEntriesChanged()
		{
			if (StoredSelectionEntriesChanged != null)
			{
				StoredSelectionEntriesChanged();
			}
		}
	}
}
