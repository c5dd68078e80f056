/*
 * Spawns monster types chosen by index into MonsterPrefabs, which also indexes respawnTimer,
 * nextRespawnTime and roomNeededToSpawn. TrySpawn is the entry point. If a type is on cooldown or
 * already queued, it can queue the type in toBeSpawnedLater and reserve that type's focus points
 * on the ImpersonateManager. In global-timer mode it starts one shared timed event through
 * SpawnLater. Otherwise it spawns at once through SpawnNow, between the OnStartSpawning and
 * OnFinishedSpawning events. A periodic check runs every 1 unit of updater time: it releases each
 * queued reservation and retries that spawn, and re-reserves the points if the spawn fails. Focus
 * points are added and removed by ReserveFocusPoints, so every reserve must be matched by one
 * release.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync;
using Seltalia.Internal;
using Seltalia.Internal.Server;

namespace Seltalia.Server {
public class ThroneRoomSpawner : ManagerComponent<ThroneRoomSpawner>, IComponentCreationCallback { //!value

/// <summary>
/// Cooldown length per type, in the same time units as AI.Time.
/// </summary>
[Persist, Synch, Constant, NoListAddRemove, MonsterSpawnIndex, LabelFrom(Function = "_Editor_GetLabelForMonsterType"), NoReorder]
float[] respawnTimer;

/// <summary>
/// Absolute AI.Time at which each type comes off cooldown; 0 means no cooldown.
/// </summary>
[Persist, Synch, Hidden, NoReorder, LabelFrom(Function = "_Editor_GetLabelForMonsterType"), MonsterSpawnIndex, NoListAddRemove] List<float> nextRespawnTime;

/// <summary>
/// Global-timer path. It reserves the type's focus points for the wait, records when the wait ends
/// and schedules SpawnNowCallback, passing the type through the event Cookie. For example,
/// respawnTimer[2] = 30 at AI.Time 100 gives GlobalNextRespawnTime 130.
/// </summary>
void SpawnLater(int type) {
	ReserveFocusPoints(type, true);
	GlobalRespawnTimer = respawnTimer[type];
	GlobalNextRespawnTime = AI.Time + GlobalRespawnTimer;
	CurrentlyGlobalSpawningType = type;
	
	var e = AI.Updater.AddTimedEvent(SpawnNowCallback, GlobalRespawnTimer);
	e.Cookie = type;
	OnStartSpawning.Raise();
}

/// <summary>
/// The reservation is released before SpawnNow, because SpawnNow's focus-point check would
/// otherwise count these points twice. Resetting the global values lets IsOnCooldown and
/// IsFirstSpawn report the idle state again.
/// </summary>
void SpawnNowCallback(float timeLeft, global::Seltalia.Shared.Updater.TimedEvent timedEvent) {
	var type = (int) timedEvent.Cookie;
	ReserveFocusPoints(type, false);
	OnFinishedSpawning.Raise();
	GlobalNextRespawnTime = 0f;
	GlobalRespawnTimer = 0f;
	CurrentlyGlobalSpawningType = -1;
	
	SpawnNow(type);
}

/// <summary>
/// Adds or removes the prefab's focus points on the owner's ImpersonateManager; it does nothing
/// when there is no manager.
/// </summary>
void ReserveFocusPoints(int type, bool reserve) {
	var manager = this.Entity.GetManager<ImpersonateManager>(false);
	if(manager == null)
		return;

	if(reserve) {
		manager.FocusPoints += HiringInfo.GetFocusPoints(MonsterPrefabs[type]);
	} else {
		manager.FocusPoints -= HiringInfo.GetFocusPoints(MonsterPrefabs[type]);
	}
}

/// <summary>
/// Returns null when the prefab is null or the focus points would exceed the maximum. In per-type
/// mode it clears the type's timer before creating the entity. Afterwards it restarts the timer for
/// the index given by the spawned entity's HiringInfo, not for the type argument.
/// </summary>
Entity SpawnNow(int type) {
	if(NotEnoughFocusPoints(type))
		return null;

	var template = MonsterPrefabs[type];
	if(template == null)
		return null;
	
	if(!useGlobalTimerBeforeSpawn)
		StopRespawnTimer(type);

	var ent = Entity.BeginCreate(template);

	//set pos
	if(ent.Location != null) {
		// Uses the per-type spawn position when there is one; otherwise it uses the throne room's
		// own position.
		var pos = throneRoom.SpawnPositions != null && type < throneRoom.SpawnPositions.Length ? throneRoom.SpawnPositions[type] : throneRoom.Entity.Location.Position;
		ent.Location.location = new global::PosHead(pos, global::RandomUtil.Heading());
	}

	World.EndCreate(ent);
	
	if(!useGlobalTimerBeforeSpawn) {
		var monster = ent.Cmp<HiringInfo>();
		if(monster != null) {
			StartRespawnTimer(monster.MonsterSpawnIndex);
		}
	}

	return ent;
}

/// <summary>
/// Reads the default FocusPoints from the template's HiringInfo. It returns true only when a
/// manager exists, fp &gt; 0 and the total would pass the maximum: for example, current 8 + fp 3 =
/// 11 &gt; max 10 gives true. A null prefab gives false.
/// </summary>
bool NotEnoughFocusPoints(int type) {
	var Prefab = MonsterPrefabs[type];
	if(Prefab == null)
		return false;

	var mngr = this.Entity.GetManager<ImpersonateManager>(false);
	IComponentTemplate hiringInfo = Prefab.Cmp<HiringInfo>();
	var fp = hiringInfo != null ? ComponentUtilsServer.GetDefaultValue<int>(hiringInfo, "FocusPoints") : 0;
	return mngr != null && fp > 0 && mngr.FocusPoints + fp > mngr.FocusPointsMax;
}

/// <summary>
/// In global mode the type is ignored. In per-type mode an index outside nextRespawnTime counts as
/// on cooldown.
/// </summary>
public bool IsOnCooldown(int type) {
	if(useGlobalTimerBeforeSpawn)
		return GlobalNextRespawnTime > 0f;
	return type < 0 || type >= nextRespawnTime.Count || AI.Time < nextRespawnTime[type];
}

[NeedsInterfaceOrBase(typeof(IRoom)), NoAllowAbstract, Constant, Choices("_Editor_GetRoomNeededToSpawn"), Synch, Persist, LabelFrom(Function = "_Editor_GetLabelForMonsterType")]
string[] roomNeededToSpawn;

[Constant, Synch, Persist, LabelFrom(Function = "_Editor_GetLabelForMonsterType")]
Loca.Entry[] roomNeededToSpawnErrors;

/// <summary>
/// Returns LocaContext.Null when the type has no room requirement or the requirement is met.
/// Otherwise it returns the type's error entry, or Loca.internal_error when roomNeededToSpawnErrors
/// has no entry at that index. The requirement counts as met when any owned component of the named
/// type sits on an entity whose RoomCollection has workstations.
/// </summary>
public LocaContext HasRoomNeededToSpawn(int type) {
	if(roomNeededToSpawn == null)
		return LocaContext.Null;
	if(type < 0 || type >= roomNeededToSpawn.Length)
		return LocaContext.Null;
	
	var needed = roomNeededToSpawn[type];
	if(string.IsNullOrEmpty(needed))
		return LocaContext.Null;
	
	var needsWorkstation = TypeUtils.Get(needed);
	if(needsWorkstation == null)
		return LocaContext.Null;
	
	var exists = World.CmpList(needsWorkstation, this.Entity.Owner).Any(w => w.Entity.Has<RoomCollection>() && w.Entity.Cmp<RoomCollection>().HasWorkstations);

	if(!exists)
		return type >= roomNeededToSpawnErrors.Length ? Loca.internal_error : roomNeededToSpawnErrors[type];
	
	return LocaContext.Null;
}

/// <summary>
/// Editor choices: the names of all non-abstract IRoom types.
/// </summary>
static IEnumerable<string> _Editor_GetRoomNeededToSpawn(IPropertyAccess property) {
	foreach(var t in TypeUtils.AllSubTypes(typeof(IRoom))) {
		if(!t.IsAbstract)
			yield return t.Name;
	}
}

/// <summary>
/// Uses the last character of the property Id as the index, so only indices 0–9 can resolve. For
/// example, an Id ending in "3" returns the label of the fourth child; any other case returns
/// "unknown".
/// </summary>
static string _Editor_GetLabelForMonsterType(IPropertyAccess p) {
	var monsterPrefabs = p.GetComponent().Get("MonsterPrefabs");
	if(monsterPrefabs == null || string.IsNullOrEmpty(monsterPrefabs.Id))
		return "unknown";
	var children = monsterPrefabs.Childs.ToArray();
	
	int index;
	if(!int.TryParse(p.Id.Substring(p.Id.Length - 1), out index) || index < 0 || index >= children.Length)
		return "unknown";
	return children[index].Value;
}

public int MonsterSpawnCount {
	get { return MonsterPrefabs.Length; }
}

[NoListAddRemove, Constant, Synch, NoReorder, Persist]
public EntityTemplate[] MonsterPrefabs;

[Persist, Synch, UnitType] List<string> monsterTypes = new List<string>();

[Persist, Synch, Hidden] float globalRespawnTimer; //sync
/// <summary>
/// Length of the pending global wait; 0 when no global spawn is pending.
/// </summary>
public float GlobalRespawnTimer { get { return globalRespawnTimer; } set { ServerUtils.Set(this, 9545, ref globalRespawnTimer, value); } }

[Persist, Synch, Hidden] float globalNextRespawnTime; //sync
public float GlobalNextRespawnTime { get { return globalNextRespawnTime; } set { ServerUtils.Set(this, 342, ref globalNextRespawnTime, value); } }

/// <summary>
/// -1 means no global spawn is in progress.
/// </summary>
[Persist, Synch, Hidden] int currentlyGlobalSpawningType = -1;
int CurrentlyGlobalSpawningType { get { return currentlyGlobalSpawningType; } set { ServerUtils.Set(this, 44065, ref currentlyGlobalSpawningType, value); } }

[Synch, Persist] bool useGlobalTimerBeforeSpawn = false;

[Description("Number of workers to spawn automatically in Multiplayer, Sandbox and Siege-like maps (aka: the player can choose the faction)...")]
[Persist] int workerAutoSpawnCount = 0;

ThroneRoom throneRoom;

[Persist, Synch, Hidden] List<int> toBeSpawnedLater = new List<int>();

/// <summary>
/// Limit per type, checked against GetSpawnLaterCount for that type.
/// </summary>
[Persist] int maxToBeSpawnedLaterQueue = 5;

/// <summary>
/// Each queued type that is off cooldown has its reservation released first, so that TrySpawn's
/// focus check does not count those points. It is then spawned without queuing. On success the
/// entry is removed and i is decremented so the next entry is not skipped; on failure the points
/// are reserved again.
/// </summary>
void OnCheckToBeSpawned(float timeLeft, global::Seltalia.Shared.Updater.TimedEvent timedEvent) {
	for(int i = 0; i < toBeSpawnedLater.Count; i++) {
		var type = toBeSpawnedLater[i];
		if(IsOnCooldown(type))
			continue;
		ReserveFocusPoints(type, false);

		Entity sameMonsterEntity;
		if(TrySpawn(type, out sameMonsterEntity, false)) {
			RSoundManager.PlaySound(this.Entity.Owner, this.Entity, "unit_recruit", false);
			toBeSpawnedLater.RemoveAt(i);
			i--;
			Dirty_ThroneRoomSpawner.ToBeSpawnedLater(this, toBeSpawnedLater);
		} else {
			ReserveFocusPoints(type, true);
		}
	}
}

[RPCTarget]
void CancelOneToBeSpawned(int type) {
	for(int i = 0; i < toBeSpawnedLater.Count; i++) {
		if(toBeSpawnedLater[i] != type)
			continue;
		ReserveFocusPoints(type, false);

		toBeSpawnedLater.RemoveAt(i);
		Dirty_ThroneRoomSpawner.ToBeSpawnedLater(this, toBeSpawnedLater);
		
		var treasureManager = this.Entity.GetManager<TreasureManager>(false);
		if(treasureManager != null) {
			var prefab = MonsterPrefabs[type];
			var cost = HiringInfo.GetEffectiveHiringCost(prefab, Entity.Owner);
			treasureManager.AddOrCreateLootGlobal(cost, new global::Pos());
			var instance = ThroneRoom.GetInstance(Entity.Owner);
			if(instance != null)
				RPopup.FloatingNumberAt(instance.dismissHole.CenterInside, cost, FloatingNumber.Gold);
		}
		
		break;
	}
}

/////////////////////////////////////////////////////////////////////////

public bool CanAddToSpawnQueue(int type) {
	if(GetSpawnLaterCount(type) >= maxToBeSpawnedLaterQueue)
		return false;
	if(NotEnoughFocusPoints(type))
		return false;
	return true;
}

public bool IsFirstSpawn(int type) {
	// In global mode this needs an empty queue and no running global wait; in per-type mode it
	// needs no queued or in-progress entry of this type.
	return useGlobalTimerBeforeSpawn ? toBeSpawnedLater.Count == 0 && GlobalRespawnTimer == 0 : GetSpawnLaterCount(type) == 0;
}

/// <summary>
/// In global mode the type currently being spawned counts once. For example, queue [1, 2, 1] with
/// type 1 in progress gives 3 for type 1.
/// </summary>
public int GetSpawnLaterCount(int type) {
	var same = 0;
	if(useGlobalTimerBeforeSpawn) {
		if(currentlyGlobalSpawningType == type)
			same++;
	}
	for(int i = 0; i < toBeSpawnedLater.Count; i++) {
		if(toBeSpawnedLater[i] == type)
			same++;
	}

	return same;
}

/// <summary>
/// Clears all per-type cooldowns; it spawns nothing by itself.
/// </summary>
public void SpawnAll() {
	for(int i = 0; i < nextRespawnTime.Count; i++) {
		nextRespawnTime[i] = 0;
	}
	Dirty_ThroneRoomSpawner.NextRespawnTime(this, nextRespawnTime);
}

/// <summary>
/// type must be a valid index into both nextRespawnTime and respawnTimer.
/// </summary>
public void StartRespawnTimer(int type) {
	nextRespawnTime[type] = AI.Time + respawnTimer[type];
	Dirty_ThroneRoomSpawner.NextRespawnTime(this, nextRespawnTime);
}

public void StopRespawnTimer(int type) {
	nextRespawnTime[type] = 0;
	Dirty_ThroneRoomSpawner.NextRespawnTime(this, nextRespawnTime);
}

public bool AllCreaturesOffCooldown() {
	for(int i = 0; i < nextRespawnTime.Count; i++) {
		if(nextRespawnTime[i] > AI.Time)
			return false;
	}

	return true;
}

/// <summary>
/// Returns true when the type is queued or scheduled by the global timer, in which case
/// spawnedEntity is null. So true does not mean an entity exists. Queuing happens only when
/// sheduleWhenOnCooldown is set and the queue check passes.
/// </summary>
public bool TrySpawn(int type, out Entity spawnedEntity, bool sheduleWhenOnCooldown) {
	var prefab = MonsterPrefabs[type];
	if(prefab == null) {
		spawnedEntity = null;
		return false;
	}
	
	if(sheduleWhenOnCooldown) {
		if(IsOnCooldown(type) || GetSpawnLaterCount(type) > 0) {
			spawnedEntity = null;
			
			if(!CanAddToSpawnQueue(type))
				return false;
			
			//lock down focus points for this
			toBeSpawnedLater.Add(type);
			ReserveFocusPoints(type, true);
			Dirty_ThroneRoomSpawner.ToBeSpawnedLater(this, toBeSpawnedLater);
			return true;
		}
	}

	if(useGlobalTimerBeforeSpawn) {
		SpawnLater(type);
		spawnedEntity = null;
		return true;
	}

	OnStartSpawning.Raise();
	var ent = SpawnNow(type);
	OnFinishedSpawning.Raise();
	
	spawnedEntity = ent;
	return ent != null;
}

/// <summary>
/// Each access builds a new registrar keyed by the event name.
/// </summary>
public EventRegistrar OnStartSpawning { get { return new EventRegistrar(this, "OnStartSpawning"); } }
public EventRegistrar OnFinishedSpawning { get { return new EventRegistrar(this, "OnFinishedSpawning"); } }

/////////////////////////////////////////////////////////////////////////

public void OnEndCreate(bool isNewCreated) {
	// Resolved on every creation, loads included, because the field is not persisted.
	throneRoom = World.CmpList<ThroneRoom>(Entity.Owner).FirstOrDefault();
	if(isNewCreated) {
		var startUp = NetworkServer.Instance.CurrentScene;
		// Only scenes that do not force a faction spawn workerAutoSpawnCount units of type 0. Type
		// 0's timer is then cleared so it starts off cooldown.
		if(startUp.ForceFaction == PlayerFaction.Any) {
			for(int i = 0; i < workerAutoSpawnCount; i++) {
				SpawnNow(0);
			}
			StopRespawnTimer(0);
		}
		
		AI.Updater.AddPeriodicEvent(OnCheckToBeSpawned, 1f);
	}

	// For saves at version 4 or lower, the focus points of every queued type are reserved again on
	// load.
	if(ServerUtils.CurrentSceneInfo.SaveVersion <= 4) {
		for(int i = 0; i < toBeSpawnedLater.Count; i++) {
			ReserveFocusPoints(toBeSpawnedLater[i], true);
		}
	}
}
}
}
