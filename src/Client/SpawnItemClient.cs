/*
 * A ring-menu entry for spawning one monster type. It reports cooldown progress, affordability,
 * cost and error tooltips, and the queued-spawn count, all read from the player stats manager.
 * While a respawn time lies in the future, it registers for per-frame updates; once server time
 * reaches that time, it unregisters and raises a state change so the menu redraws. The
 * subscriptions added in RegisterStateChanged must be removed again in UnregisterStateChanged.
 */
using UnityEngine;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class SpawnItemClient : RingMenuItemClient, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		/// <summary>
		/// Monster type index, used both as the key for stats lookups and as the index into
		/// MonsterPrefabs.
		/// </summary>
		[SynchFrom(54580)] private int monsterType;

		/// <summary>
		/// Server time of the next respawn for this type, refreshed from stats whenever they report
		/// a change.
		/// </summary>
		private float nextRespawnTime;

		#region Update
		void IEvilUpdate.EvilUpdate()
		{
			// Polls only until the cooldown ends, then stops polling and redraws the item once.
			if (ServerTime.time >= nextRespawnTime)
			{
				UnregisterUpdate();
				RaiseStateChanged();
			}
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
		#endregion

		public override void RegisterStateChanged(RingMenuProviderClient provider)
		{
			base.RegisterStateChanged(provider);
			PlayerStatsClient stats = ManagerBehaviour<PlayerStatsClient>.Instance;
			if (stats != null)
			{
				// Two handlers share this event and run in the order added: first the respawn time
				// is refreshed and polling may start, then the item redraws with that new time.
				stats.MonsterNextRespawnTimeChanged += MonsterNextRespawnTimeChanged;
				stats.MonsterNextRespawnTimeChanged += RaiseStateChanged;
				stats.OnToBeSpawnedLaterChanged += RaiseStateChanged;
				// Called once right away, so the cached respawn time and polling match the current
				// stats without waiting for a change.
				MonsterNextRespawnTimeChanged();
			}
			ImpersonateManagerClient impersonateManager = ManagerBehaviour<ImpersonateManagerClient>.Instance;
			if (impersonateManager != null)
				impersonateManager.OnFocusPointsChanged += RaiseStateChanged;
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			// Enabling clears any update registration; polling is restarted only through
			// MonsterNextRespawnTimeChanged.
			UnregisterUpdate();
		}

		public override void UnregisterStateChanged(RingMenuProviderClient provider)
		{
			// Looks up the manager through GetInstance with a false flag instead of Instance, and
			// skips unsubscribing if none is returned.
			PlayerStatsClient stats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Myself, false);
			if (stats != null)
			{
				stats.MonsterNextRespawnTimeChanged -= MonsterNextRespawnTimeChanged;
				stats.MonsterNextRespawnTimeChanged -= RaiseStateChanged;
				stats.OnToBeSpawnedLaterChanged     -= RaiseStateChanged;
			}
			ImpersonateManagerClient impersonateManager = ManagerBehaviour<ImpersonateManagerClient>.GetInstance(OwnerClient.Myself, false);
			if (impersonateManager != null)
				impersonateManager.OnFocusPointsChanged -= RaiseStateChanged;
			// The base is called last here, the reverse of RegisterStateChanged, where it is
			// called first.
			base.UnregisterStateChanged(provider);
		}

		private void MonsterNextRespawnTimeChanged()
		{
			this.nextRespawnTime = ManagerBehaviour<PlayerStatsClient>.Instance.GetNextRespawnTime(monsterType);
			// If the respawn time has already passed, no polling is started.
			if (nextRespawnTime > ServerTime.time)
				RegisterUpdate();
		}

		public override float GetCooldownProgress(RingMenuProviderClient provider)
		{
			float progress = 1;

			// A valid translation here is an error message (UpdateMouseOverError shows it), so a
			// blocked spawn reports 0.
			if (ManagerBehaviour<PlayerStatsClient>.Instance.HasRoomNeededToSpawn(monsterType).Valid == true)
			{
				return 0;
			}
			float timer = ManagerBehaviour<PlayerStatsClient>.Instance.GetRespawnTimer(monsterType);
			// With no per-type timer, the result is 1 only when a global spawn timer is in use,
			// this type is not the one spawning globally, and nothing of it is queued; otherwise
			// it is 0.
			if (timer == 0)
			{
				//we trigger a global cooldown
				if (ManagerBehaviour<PlayerStatsClient>.Instance.useGlobalTimerBeforeSpawn &&
					ManagerBehaviour<PlayerStatsClient>.Instance.currentlyGlobalSpawningType!= monsterType && 
					ManagerBehaviour<PlayerStatsClient>.Instance.GetSpawnLaterCount(monsterType)==0)
				{
					return 1;
				}					
				progress=0;
			}
			else
			{
				// Example: a timer of 10 with 4 seconds left gives 1 - 4/10 = 0.6. The value is
				// not clamped to 0..1 here.
				progress = 1 - (nextRespawnTime - ServerTime.time) / timer;
			}
			return progress;
		}

		protected override bool EnoughResources()
		{
			// Any queued spawn of this type makes the item count as affordable without consulting
			// the throne room.
			int spawnLater = ManagerBehaviour<PlayerStatsClient>.Instance.GetSpawnLaterCount(monsterType);
			if (spawnLater > 0)
				return true;

			ThroneRoomClient throneRoom = ThroneRoomClient.GetInstance(OwnerClient.Myself);
			// Without a throne room for this player, nothing counts as affordable.
			if (throneRoom == null)
				return false;
			if (ThroneRoomClient.GetInstance(OwnerClient.Myself).CanSpawn(monsterType))
				return true;

			return false;
		}

        public override void UpdateMouseOverEffects(MouseOver mouseOver)
        {
            if (mouseOver == null || !mouseOver.HasEffects)
                return;

            // Effects are rebuilt on each call: the gold cost, then the focus point cost, each
            // number wrapped in white color tags.
            mouseOver.Effects = string.Empty;
			Template template = ManagerBehaviour<PlayerStatsClient>.Instance.MonsterPrefabs[monsterType];
            var prefabInfo = template.Cmp<RHiringInfo>();
			if (prefabInfo != null)
			{
				// Gold is shown as the throne room's effective hiring cost, not the raw prefab
				// value.
				float hiringCost = ThroneRoomClient.GetEffectiveHiringCost(prefabInfo);
                mouseOver.AppendEffects(LocaManager.GetDirect<Loca.Cost>(Loca.buildcost_gold, "GoldCost", "<color=#FFFFFF>" + hiringCost + "</color>"));
				
				int focusCost = prefabInfo.GetValue<int>("FocusPoints");
				mouseOver.AppendEffects(LocaManager.GetDirect<Loca.Cost>(Loca.buildcost_focus_points, "FocusPointsCost", "<color=#FFFFFF>" + focusCost + "</color>"));
			}
        }

		public override void UpdateMouseOverError(MouseOver mouseOver)
		{
			// The base error text is built first; everything below only appends to it.
			base.UpdateMouseOverError(mouseOver);
			if (mouseOver == null || !mouseOver.HasError)
				return;

            float dt = ManagerBehaviour<PlayerStatsClient>.Instance.GetNextRespawnTime(monsterType) - ServerTime.time;
            // The cooldown message appears only while the respawn time lies ahead and at least one
            // spawn of this type is queued.
            if (dt > 0 && ManagerBehaviour<PlayerStatsClient>.Instance.GetSpawnLaterCount(monsterType) > 0)
				mouseOver.AppendError(LocaManager.GetDirect<Loca.UnitInfo>(Loca.error_unit_spawn_on_cooldown, "RespawnCooldown", LocaManager.FormatTime(dt)));

			Template template = ManagerBehaviour<PlayerStatsClient>.Instance.MonsterPrefabs[monsterType];
            var prefabInfo = template.Cmp<RHiringInfo>();
			if (prefabInfo != null)
			{
				int focusCost = prefabInfo.GetValue<int>("FocusPoints");
				ImpersonateManagerClient impersonate = ManagerBehaviour<ImpersonateManagerClient>.Instance;
				// The cost is checked as if added to the points already used: with 8 of 10 used
				// and a cost of 3, 8 + 3 > 10 adds the error.
				if (focusCost > 0 && impersonate.FocusPoints + focusCost > impersonate.FocusPointsMax)
				{
					mouseOver.AppendError(LocaManager.Get(Loca.builderror_not_enough_focus_points));
				}
				
				// gold
				float hiringCost = ThroneRoomClient.GetEffectiveHiringCost(prefabInfo);
				// Compares the same effective hiring cost shown in the effects against the
				// player's current gold.
				if (hiringCost > ManagerBehaviour<PlayerStatsClient>.Instance.Gold)
				{
					mouseOver.AppendError(LocaManager.Get(Loca.not_enough_gold));
				}
			}
			// full throne hall
			LocaManager.Translation locationhallerror = ManagerBehaviour<PlayerStatsClient>.Instance.HasRoomNeededToSpawn(monsterType);
			// Valid means HasRoomNeededToSpawn returned a message describing why the spawn is
			// blocked.
			if (locationhallerror.Valid)
			{
				mouseOver.AppendError(LocaManager.Get(locationhallerror));
			}
		}

		public override string GetCount()		
		{
			int spawnLater = ManagerBehaviour<PlayerStatsClient>.Instance.GetSpawnLaterCount(monsterType);			
			// A count of zero shows no badge; any other count is shown as its number.
			switch (spawnLater)
			{
					case 0 : return string.Empty;
					case 1 : return "1";
					case 2 : return "2";
					case 3 : return "3";
					case 4 : return "4";
					case 5 : return "5";
					default:  return spawnLater.ToString();
			}
		}

		public override void OnClick(RingMenuProviderClient provider)
		{
			base.OnClick(provider);
		}

		public override void OnRightClick(RingMenuProviderClient provider)
		{
			// Removes one queued spawn of this type before the base right-click handling runs.
			RThroneRoomSpawner.CancelOneToBeSpawned(ManagerBehaviour<PlayerStatsClient>.Instance, monsterType);
			base.OnRightClick(provider);
		}
	}
}
