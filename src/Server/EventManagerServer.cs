/*
 * Runs the server's event bus, which calls handlers registered under string event ids when an
 * event is raised. Each handler is registered either for every sender or for one sender, and it
 * goes into either a persisted pair of dictionaries or a transient pair. While a raise is running,
 * a counter is held above zero. During that time new registrations are queued and unregistrations
 * only null out list slots, so the lists being iterated never shift. When the outermost raise
 * finishes, the nulled slots are compacted, empty lists are dropped and the queued registrations
 * are applied. The persisted pair is saved as compact comma-separated lines when the delegate can
 * be rebuilt from an entity id, a type name and a method name; otherwise it goes through the
 * generic factory. On load, delegates are rebuilt by reflection, checked against EventParamTypes.
 * A periodic sweep removes entries whose target or sender has been destroyed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Seltalia.Server;
using Seltalia.Server.Serialization;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using SeltaliaCommon;
using Pair = Seltalia.Shared.Pair;
using Tile = SeltaliaAsync.Evil.Tile;

namespace Seltalia.Server
{
    public class EventManagerServer : IComponent, IPersistableComponentHelper, IEventManager, IValidatableObject
    {
        /// <summary>
        /// Handlers that ignore the sender, keyed by event id. This dictionary and senderEntries
        /// are the only ones written by the serialization methods.
        /// </summary>
        [Hidden]
        [PersistAttribute]
        Dictionary<string, List<Entry>> globalEntries = new Dictionary<string, List<Entry>>();
        /// <summary>
        /// Transient counterpart of globalEntries for registrations made with serialize set to
        /// false. It is raised and swept, but never saved or loaded.
        /// </summary>
        Dictionary<string, List<Entry>> globalEntriesNonSerialized = new Dictionary<string, List<Entry>>();

        /// <summary>
        /// Handlers tied to one sender: event id, then sender object, then the handlers in
        /// registration order.
        /// </summary>
        [PersistAttribute]
        [Hidden]
        Dictionary<string, Dictionary<IValidatableObject, List<Entry>>> senderEntries = new Dictionary<string, Dictionary<IValidatableObject, List<Entry>>>();
        /// <summary>
        /// Transient counterpart of senderEntries; DoRaise and ClearInvalidAll walk it alongside
        /// the persisted map.
        /// </summary>
        Dictionary<string, Dictionary<IValidatableObject, List<Entry>>> senderEntriesNonSerialized = new Dictionary<string, Dictionary<IValidatableObject, List<Entry>>>();

        /// <summary>
        /// Persisted registrations that arrived while lockRegisters was above zero. The outermost
        /// DoRaiseS applies them once the count is back to zero, dropping any whose target or
        /// sender is no longer valid by then.
        /// </summary>
        List<Entry> queuedRegisters = new List<Entry>();
        /// <summary>
        /// Same queue as queuedRegisters, but flushed into the transient dictionaries.
        /// </summary>
        List<Entry> queuedRegistersNonSerialized = new List<Entry>();
        /// <summary>
        /// Sender lists that got null slots during a raise. They are shared across nested raises
        /// and compacted only by the raise that brings lockRegisters back to zero.
        /// </summary>
        List<SenderCleanupInfo> needsCleanupSender = new List<SenderCleanupInfo>();
        /// <summary>
        /// Global lists with null slots awaiting compaction, keyed by event id so an emptied list
        /// can be removed from its map.
        /// </summary>
        List<KeyValuePair<string, List<Entry>>> needsCleanupGlobal = new List<KeyValuePair<string, List<Entry>>>();
        /// <summary>
        /// Class name and method name pairs whose saved entries are skipped when old saves are
        /// loaded. The list is built by InitIgnoredEvents and stays null until DeserializeBlock
        /// runs.
        /// </summary>
        List<Seltalia.Shared.Pair<string, string>> ignoredEvents;

        public Entity Entity { get; private set; }

        /// <summary>
        /// Wrapper types indexed by 3 * (event parameter count - 1) + handler parameter count,
        /// covering events with one to three parameters. For example, a two-parameter event with a
        /// one-parameter handler uses slot 3 * 1 + 1 = 4. Null slots are combinations that never
        /// need a wrapper, because equal counts bind directly and larger handler counts are
        /// rejected earlier.
        /// </summary>
        static Type[] GenericWrappers = new[] { typeof(Action1To0Wrapper<>), null, null, typeof(Action2To0Wrapper<,>), typeof(Action2To1Wrapper<,>), null, typeof(Action3To0Wrapper<,,>), typeof(Action3To1Wrapper<,,>), typeof(Action3To2Wrapper<,,>) };
        /// <summary>
        /// Open delegate types indexed by parameter count from zero to four. They are closed with
        /// MakeGenericType when a saved handler is rebound.
        /// </summary>
        static Type[] ActionTypes = new[] { typeof(Action), typeof(Action<>), typeof(Action<,>), typeof(Action<,,>), typeof(Action<,,,>) };

        /// <summary>
        /// Nesting depth of DoRaiseS calls currently running. Above zero, Register queues entries
        /// and DoUnregister leaves null slots in place instead of removing them.
        /// </summary>
        int lockRegisters = 0;
        /// <summary>
        /// Number of ClearInvalidCheck calls since the last sweep.
        /// </summary>
        int lastCheckFrameCounter = 0;

        /// <summary>
        /// Argument types for each event id, in the order Raise passes them. Compact saving needs
        /// an entry here for wrapped handlers, and compact loading uses it to validate handler
        /// signatures and to build wrappers. An id missing from this table can still be saved
        /// through the generic factory path.
        /// </summary>
        public static Dictionary<string, Type[]> EventParamTypes = new Dictionary<string, Type[]>()
        {
            {"CloseCombatTracker.OnEnterCloseCombat", new Type[] {typeof (Combat)}},
            {"CloseCombatTracker.OnLeftCloseCombat", new Type[] {typeof (Combat)}},
            {"Combat.Invulnerable.OnActivated", new Type[] {}},
            {"Combat.Invulnerable.OnDeactivated", new Type[] {}},
            {"Combat.Unkillable.OnActivated", new Type[] {}},
            {"Combat.Unkillable.OnDeactivated", new Type[] {}},
            {"Combat.Ignored.OnActivated", new Type[] {}},
            {"Combat.Ignored.OnDeactivated", new Type[] {}},
            {"Combat.Detected.OnActivated", new Type[] {}},
            {"Combat.Detected.OnDeactivated", new Type[] {}},
            {"Combat.Invisible.OnActivated", new Type[] {}},
            {"Combat.Invisible.OnDeactivated", new Type[] {}},
            {"Combat.NonThreat.OnActivated", new Type[] {}},
            {"Combat.NonThreat.OnDeactivated", new Type[] {}},
            {"Combat.IsPreferredTarget.OnActivated", new Type[] {}},
            {"Combat.IsPreferredTarget.OnDeactivated", new Type[] {}},
            {"Combat.OnShouldEnemyAcceptMe", new Type[] {typeof (Combat), typeof (Seltalia.Shared.EventManager.Veto)}},
            {"Combat.OnIAcceptTheEnemy", new Type[] {typeof (Combat), typeof (Seltalia.Shared.EventManager.Veto)}},
            {"Combat.OnAggroRadiusChanged", new Type[] {}},
            {"Combat.Died", new Type[] {typeof (Combat), typeof (Combat)}},
            {"Combat.Revived", new Type[] {typeof (Combat)}},
            {"Combat.OwnerChangedByBuff", new Type[] {typeof (Entity), typeof (Entity)}},
            {"Combat.AttackReceived", new Type[] {typeof (Combat.DamageData), typeof (Combat)}},
            {"Combat.DamageReceived", new Type[] {typeof (Combat), typeof (float)}},
            {"Combat.DealDamage", new Type[] {typeof (Combat.DamageData), typeof (Combat)}},
            {"Combat.BecameEnemyOfSomeone", new Type[] {typeof (Combat)}},
            {"Combat.OnEnterCloseCombatWith", new Type[] {typeof (Combat)}},
            {"Combat.OnLastEnemyGone", new Type[] {}},
            {"Combat.Stunned.OnActivated", new Type[] {}},
            {"Combat.Stunned.OnDeactivated", new Type[] {}},
            {"Combat.WeaponDrawn.OnActivated", new Type[] {}},
            {"Combat.WeaponDrawn.OnDeactivated", new Type[] {}},
            {"Combat.PreventHealing.OnActivated", new Type[] {}},
            {"Combat.PreventHealing.OnDeactivated", new Type[] {}},
            {"Combat.PreventRevive.OnActivated", new Type[] {}},
            {"Combat.PreventRevive.OnDeactivated", new Type[] {}},
            {"DesmodiFight.OnNewCommand", new Type[] {}},
            {"FightStartGlobal", new Type[] {typeof (Entity)}},
            {"DesmodiFight.FightStart", new Type[] {}},
            {"DesmodiFight.FightEnded", new Type[] {}},
            {"DesmodiFight.PreventTargetSwitch.OnActivated", new Type[] {}},
            {"DesmodiFight.PreventTargetSwitch.OnDeactivated", new Type[] {}},
            {"GoblinAssassinFight.OnNewCommand", new Type[] {}},
            {"GoblinAssassinFight.FightStart", new Type[] {}},
            {"GoblinAssassinFight.FightEnded", new Type[] {}},
            {"GoblinAssassinFight.PreventTargetSwitch.OnActivated", new Type[] {}},
            {"GoblinAssassinFight.PreventTargetSwitch.OnDeactivated", new Type[] {}},
            {"PlayerFightActivity.OnNewCommand", new Type[] {}},
            {"PlayerFightActivity.FightStart", new Type[] {}},
            {"PlayerFightActivity.FightEnded", new Type[] {}},
            {"PlayerFightActivity.PreventTargetSwitch.OnActivated", new Type[] {}},
            {"PlayerFightActivity.PreventTargetSwitch.OnDeactivated", new Type[] {}},
            {"SkeletonFight.OnNewCommand", new Type[] {}},
            {"SkeletonFight.FightStart", new Type[] {}},
            {"SkeletonFight.FightEnded", new Type[] {}},
            {"SkeletonFight.PreventTargetSwitch.OnActivated", new Type[] {}},
            {"SkeletonFight.PreventTargetSwitch.OnDeactivated", new Type[] {}},
            {"TrollRockThrowerFight.OnNewCommand", new Type[] {}},
            {"TrollRockThrowerFight.FightStart", new Type[] {}},
            {"TrollRockThrowerFight.FightEnded", new Type[] {}},
            {"TrollRockThrowerFight.PreventTargetSwitch.OnActivated", new Type[] {}},
            {"TrollRockThrowerFight.PreventTargetSwitch.OnDeactivated", new Type[] {}},
            {"HordeCommonBrainData.NoThirstGeneration.OnActivated", new Type[] {}},
            {"HordeCommonBrainData.NoThirstGeneration.OnDeactivated", new Type[] {}},
            {"DemonCommonBrainData.NoWorshipGeneration.OnActivated", new Type[] {}},
            {"DemonCommonBrainData.NoWorshipGeneration.OnDeactivated", new Type[] {}},
            {"UndeadCommonBrainData.NoRestingGeneration.OnActivated", new Type[] {}},
            {"UndeadCommonBrainData.NoRestingGeneration.OnDeactivated", new Type[] {}},
            {"UnitDismissed", new Type[] {typeof (Entity)}},
            {"Interactable.InteractedWith", new Type[] {typeof (Interactor), typeof (Interactable)}},
            {"Interactor.OnAfterInteraction", new Type[] {}},
            {"Mover.Immobilized.OnActivated", new Type[] {}},
            {"Mover.Immobilized.OnDeactivated", new Type[] {}},
            {"Mover.StayAtPosition.OnActivated", new Type[] {}},
            {"Mover.StayAtPosition.OnDeactivated", new Type[] {}},
            {"Mover.UseBattleSpeedFactor.OnActivated", new Type[] {}},
            {"Mover.UseBattleSpeedFactor.OnDeactivated", new Type[] {}},
            {"Mover.OnMaxSpeedChanged", new Type[] {}},
            {"Payday", new Type[] {}},
            {"OnActivityChanged", new Type[] {typeof (Entity), typeof (ActivityInfo)}},
            {"FightActivity.OnNewCommand", new Type[] {}},
            {"FightActivity.FightStart", new Type[] {}},
            {"FightActivity.FightEnded", new Type[] {}},
            {"FightActivity.PreventTargetSwitch.OnActivated", new Type[] {}},
            {"FightActivity.PreventTargetSwitch.OnDeactivated", new Type[] {}},
            {"Raid.OnLeaderChanged", new Type[] {}},
            {"Raid.OnLastMemberDied", new Type[] {typeof (Combat)}},
            {"OnFocusPointsChanged", new Type[] {typeof (HiringInfo)}},
            {"MonsterDrinkBeer.OnAfterDrinkBeer", new Type[] {}},
            {"OnDrinkBeer", new Type[] {typeof (Entity)}},
            {"TrainingChanged", new Type[] {typeof (Entity), typeof (MonsterTraining.TrainingStateType)}},
            {"ProductionWalkBetweenWorkplaces.OnStartWorking", new Type[] {}},
            {"ProductionWalkBetweenWorkplaces.OnEndWorking", new Type[] {}},
            {"Puppet.OnOrdersCleared", new Type[] {}},
            {"Puppet.OnNewOrder", new Type[] {}},
            {"PuppetAttack.OnAttack", new Type[] {typeof (Combat)}},
            {"RtsControlledActivity.BlockUserInput.OnActivated", new Type[] {}},
            {"RtsControlledActivity.BlockUserInput.OnDeactivated", new Type[] {}},
            {"Energy.OnOutOfEnergy", new Type[] {}},
            {"Energy.PreventEnergyRegeneration.OnActivated", new Type[] {}},
            {"Energy.PreventEnergyRegeneration.OnDeactivated", new Type[] {}},
            {"CanBeRallied.Rallied.OnActivated", new Type[] {}},
            {"CanBeRallied.Rallied.OnDeactivated", new Type[] {}},
            {"CanBeRallied.IgnoreRally.OnActivated", new Type[] {}},
            {"CanBeRallied.IgnoreRally.OnDeactivated", new Type[] {}},
            {"OnGlobalSkillEvent", new Type[] {typeof (Skill), typeof (SkillEvent), typeof (Skill.SkillData)}},
            {"SkillSummonMonster.OnSummonPreCreate", new Type[] {typeof (Entity)}},
            {"SkillMaster.PreventActiveSkills.OnActivated", new Type[] {}},
            {"SkillMaster.PreventActiveSkills.OnDeactivated", new Type[] {}},
            {"PixieAugustinusFightBrain.OnNewCommand", new Type[] {}},
            {"PixieAugustinusFightBrain.FightStart", new Type[] {}},
            {"PixieAugustinusFightBrain.FightEnded", new Type[] {}},
            {"PixieAugustinusFightBrain.PreventTargetSwitch.OnActivated", new Type[] {}},
            {"PixieAugustinusFightBrain.PreventTargetSwitch.OnDeactivated", new Type[] {}},
            {"DemigodBossFightActivity.OnNewCommand", new Type[] {}},
            {"DemigodBossFightActivity.FightStart", new Type[] {}},
            {"DemigodBossFightActivity.FightEnded", new Type[] {}},
            {"DemigodBossFightActivity.PreventTargetSwitch.OnActivated", new Type[] {}},
            {"DemigodBossFightActivity.PreventTargetSwitch.OnDeactivated", new Type[] {}},
            {"Trap.IsSomeoneAffected.OnActivated", new Type[] {}},
            {"Trap.IsSomeoneAffected.OnDeactivated", new Type[] {}},
            {"Created", new Type[] {typeof (Unit)}},
            {"Destroyed", new Type[] {typeof (Unit)}},
            {"Died", new Type[] {typeof (Unit)}},
            {"Unit.DamageReceived", new Type[] {typeof (Unit)}},
            {"Unit.LifeDroppedBelow25Percent", new Type[] {typeof (Unit)}},
            {"Unit.LifeDroppedBelow50Percent", new Type[] {typeof (Unit)}},
            {"Unit.LifeDroppedBelow75Percent", new Type[] {typeof (Unit)}},
            {"Unit.UnkillableAboutToGetKilled", new Type[] {typeof (Unit)}},
            {"OwnerChanged", new Type[] {typeof (Unit), typeof (OwnerEn)}},
            {"Buff.OnAddTarget", new Type[] {typeof (Entity)}},
            {"Buff.OnRemoveTarget", new Type[] {typeof (Entity)}},
            {"BuffManager.OnResistanceChanged", new Type[] {typeof (BuffPartCategoriesEn), typeof (bool), typeof (Entity)}},
            {"BuffManager.OnGotBuff", new Type[] {}},
            {"BuffManager.OnLostBuff", new Type[] {}},
            {"CombatTest.OnFinished", new Type[] {}},
            {"Door.OnDoorStateChanged", new Type[] {typeof (Door)}},
            {"CostFieldDoor.Dirty", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"CostFieldDoor.DirtyNoWalkable", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"SightBlockerDoor.DirtyHeight", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"DungeonCloakObserverCreated", new Type[] {typeof (DungeonCloakObserver)}},
            {"EvilHandInteractable.OnClicked", new Type[] {}},
            {"OnInteracted", new Type[] {typeof (Entity)}},
            {"OnDecideEvilInterestFor", new Type[] {typeof (Entity), typeof (EvilHandPickup.DecideEvilInterest)}},
            {"EvilInterestGenerator.DecideEvilInterestFor", new Type[] {typeof (Entity), typeof (EvilHandPickup.DecideEvilInterest)}},
            {"EvilHandPickup.BeforePickup", new Type[] {typeof (EvilHandPickup), typeof (EvilHandPickup.ReplacementPickup)}},
            {"EvilHandPickup.Pickup", new Type[] {typeof (EvilHandPickup)}},
            {"EvilHandPickup.BeforePutdown", new Type[] {typeof (Pos), typeof (EvilHandPickup.PutdownPlace)}},
            {"EvilHandPickup.Putdown", new Type[] {typeof (EvilHandPickup)}},
            {"EvilHandPickup.PutdownFinished", new Type[] {typeof (EvilHandPickup)}},
            {"EvilHandPickup.OnDecideEvilInterest", new Type[] {typeof (EvilHandPickup.DecideEvilInterest)}},
            {"EvilHandPickup.PreventPicking.OnActivated", new Type[] {}},
            {"EvilHandPickup.PreventPicking.OnDeactivated", new Type[] {}},
            {"Entity.OnRegionChanged", new Type[] {typeof (Region)}},
            {"Entity.OnOwnerChanged", new Type[] {typeof (Entity), typeof (OwnerEn)}},
            {"Entity.OnBeforeDestroyed", new Type[] {typeof (Entity)}},
            {"GettingSlapped.PreventSlapping.OnActivated", new Type[] {}},
            {"GettingSlapped.PreventSlapping.OnDeactivated", new Type[] {}},
            {"OnGettingSlapped", new Type[] {typeof (Entity)}},
            {"GettingSlapped.OnSlap", new Type[] {}},
            {"Gimmick.Deactivated.OnActivated", new Type[] {}},
            {"Gimmick.Deactivated.OnDeactivated", new Type[] {}},
            {"Gimmick.OnBuild", new Type[] {typeof (Gimmick)}},
            {"Gimmick.OnUnbuild", new Type[] {typeof (Gimmick)}},
            {"Location.OnTeleport", new Type[] {typeof (Entity)}},
            {"Location.OnHeadingTeleport", new Type[] {}},
            {"Location.OnLocationChanged", new Type[] {typeof (PosHead), typeof (Entity)}},
            {"Location.OnTileChanged", new Type[] {typeof (Tile)}},
            {"CostFieldCombined.Dirty", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"CostFieldCombined.DirtyNoWalkable", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"CostFieldCombined.DirtyHeight", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"CostFieldCheap.Dirty", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"CostFieldCheap.DirtyNoWalkable", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"CostFieldTileField.Dirty", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"CostFieldTileField.DirtyNoWalkable", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"CostFieldObstacle.Dirty", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"CostFieldObstacle.DirtyNoWalkable", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"FarseerBody.Disabled.OnActivated", new Type[] {}},
            {"FarseerBody.Disabled.OnDeactivated", new Type[] {}},
            {"FarseerBody.PassThroughEnemy.OnActivated", new Type[] {}},
            {"FarseerBody.PassThroughEnemy.OnDeactivated", new Type[] {}},
            {"FarseerBody.Hold.OnActivated", new Type[] {}},
            {"FarseerBody.Hold.OnDeactivated", new Type[] {}},
            {"PhxCircleSensor.SensorEntered", new Type[] {typeof (PhxStimulus)}},
            {"PhxCircleSensor.SensorLeft", new Type[] {typeof (PhxStimulus)}},
            {"EnemyFowSensor.SensorEntered", new Type[] {typeof (PhxStimulus)}},
            {"EnemyFowSensor.SensorLeft", new Type[] {typeof (PhxStimulus)}},
            {"EnemyCircleSensor.SensorEntered", new Type[] {typeof (PhxStimulus)}},
            {"EnemyCircleSensor.SensorLeft", new Type[] {typeof (PhxStimulus)}},
            {"FriendlyCircleSensor.SensorEntered", new Type[] {typeof (PhxStimulus)}},
            {"FriendlyCircleSensor.SensorLeft", new Type[] {typeof (PhxStimulus)}},
            {"ArcSensor.SensorEntered", new Type[] {typeof (PhxStimulus)}},
            {"ArcSensor.SensorLeft", new Type[] {typeof (PhxStimulus)}},
            {"EnemyArcSensor.SensorEntered", new Type[] {typeof (PhxStimulus)}},
            {"EnemyArcSensor.SensorLeft", new Type[] {typeof (PhxStimulus)}},
            {"PhxAABBSensor.SensorEntered", new Type[] {typeof (PhxStimulus)}},
            {"PhxAABBSensor.SensorLeft", new Type[] {typeof (PhxStimulus)}},
            {"PhxOBBSensor.SensorEntered", new Type[] {typeof (PhxStimulus)}},
            {"PhxOBBSensor.SensorLeft", new Type[] {typeof (PhxStimulus)}},
            {"PhxTileAreaSensor.SensorEntered", new Type[] {typeof (PhxStimulus)}},
            {"PhxTileAreaSensor.SensorLeft", new Type[] {typeof (PhxStimulus)}},
            {"PhxCombinedSensor.SensorEntered", new Type[] {typeof (PhxStimulus)}},
            {"PhxCombinedSensor.SensorLeft", new Type[] {typeof (PhxStimulus)}},
            {"BeerManager.CurrencyChanged", new Type[] {}},
            {"CurrencyPile.Dirty", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"CurrencyPile.DirtyNoWalkable", new Type[] {typeof (TileBounds), typeof (ICostField)}},
            {"DigManager.OnMarkedForDiggingChanged", new Type[] {typeof (Tile), typeof (bool)}},
            {"EvilnessManager.OnEvilnessGained", new Type[] {}},
            {"GameEventManager.GameEvent", new Type[] {typeof (GameEventType)}},
            {"IdleManager.PlayerIdled", new Type[] {typeof (float), typeof (bool)}},
            {"ImpersonateManager.FocusPointsChanged", new Type[] {}},
            {"ImpersonateManager.FocusPointsMaxChanged", new Type[] {}},
            {"MissionGoalStateChanged", new Type[] {typeof (MissionGoal)}},
            {"MissionGoalManager.CountdownOver", new Type[] {typeof (MissionGoal)}},
            {"MissionGoalManager.GoalAchieved", new Type[] {typeof (MissionGoal)}},
            {"PlayerStats.TierChanged", new Type[] {typeof (int)}},
            {"PlayerStats.VictoryPointsChanged", new Type[] {typeof (PlayerStats)}},
            {"SpellManager.CurrencyChanged", new Type[] {}},
            {"TreasureManager.GoldPerTileChanged", new Type[] {typeof (TreasureManager)}},
            {"TreasureManager.OnGoldChanged", new Type[] {typeof (Tile)}},
            {"TreasureManager.CurrencyChanged", new Type[] {}},
            {"WorkshopManager.CurrencyChanged", new Type[] {}},
            {"ProducedResearchItem.OnResearched", new Type[] {typeof (EntityTemplate)}},
            {"ResearchItem.OnResearched", new Type[] {typeof (EntityTemplate)}},
            {"RingMenuManager.OnResearchFinished", new Type[] {typeof (EntityTemplate)}},
            {"RingMenuManager.OnItemBlacklisted", new Type[] {typeof (EntityTemplate), typeof (bool)}},
            {"ArmoryWorkstation.OnWorkingUnitStart", new Type[] {typeof (Entity)}},
            {"ArmoryWorkstation.OnWorkingUnitEnd", new Type[] {typeof (Entity)}},
            {"DoorManager.OnDoorLockedStateChanged", new Type[] {}},
            {"CrystalMiningWorkstation.OnWorkingUnitStart", new Type[] {typeof (Entity)}},
            {"CrystalMiningWorkstation.OnWorkingUnitEnd", new Type[] {typeof (Entity)}},
            {"OnRoomCreated", new Type[] {typeof (Room), typeof (Tile[])}},
            {"OnRoomExtended", new Type[] {typeof (Room), typeof (Tile[])}},
            {"OnRoomBuilt", new Type[] {typeof (Room), typeof (Tile[])}},
            {"RoomCollection.OnWorkstationCreated", new Type[] {}},
            {"RoomCollection.OnWorkstationDestroyed", new Type[] {}},
            {"RoomCollection.OnCapacityDirty", new Type[] {}},
            {"ThroneRoomSpawner.OnStartSpawning", new Type[] {}},
            {"ThroneRoomSpawner.OnFinishedSpawning", new Type[] {}},
            {"Workstation.OnWorkingUnitStart", new Type[] {typeof (Entity)}},
            {"Workstation.OnWorkingUnitEnd", new Type[] {typeof (Entity)}},
            {"ScriptActivity.ContinueActions", new Type[] {}},
            {"ScriptActivity.ScriptActivityFinished", new Type[] {}},
            {"ScriptContainer.ScriptActivityFinishedEvent", new Type[] {}},
            {"SelectionGroup.LastUnitDied", new Type[] {typeof (Combat), typeof (Combat)}},
            {"OnPickup", new Type[] {typeof (OwnerEn), typeof (Entity)}},
            {"OnDrop", new Type[] {typeof (OwnerEn), typeof (Entity)}},
            {"TileArea.TileAreaChanged", new Type[] {typeof (Tile), typeof (bool)}},
            {"TileDiggedStatusChanged", new Type[] {typeof (Tile), typeof (bool)}},
            {"TileDiscoveredStatusChanged", new Type[] {typeof (Tile), typeof (bool)}},
            {"CloakedTileDiscoveredStatusChanged", new Type[] {typeof (Tile), typeof (bool)}},
            {"UnitSpawner.Spawned", new Type[] {typeof (List<Entity>), typeof (Raid)}},
            {"SpawnedGlobal", new Type[] {typeof (UnitSpawner), typeof (Raid)}},
            {"UnitSpawnerConstantInterval.OnLastSpawnGroupDied", new Type[] {}},
            {"OnEntityCreated", new Type[] {typeof (Entity)}}
        };

        /// <summary>
        /// Builds an Entry and either stores it at once or queues it when a raise is in progress.
        /// The serialize flag alone decides whether the entry survives a save.
        /// </summary>
        void IEventManager.Register(string eventId, IValidatableObject sender, object handle, Delegate action, IValidatableObject target, bool serialize)
        {
            // A null target would break later validity checks and the compact format, both of
            // which read the target on every entry.
            LoggingBase<IComponent>.Assert(!(target == null), "Could not set target entity/component of the event. Event callback must be named functions of MonoBehaviour, ScriptableObject or IComponent.");

            var entry = new Entry()
            {
                eventId = eventId,
                handle = handle,
                action = action,
                target = target,
                sender = sender,
            };

            // Adding to a list that ProcessEventListRaise is walking could make the new handler
            // fire for an event raised before it registered, so the entry waits in a queue
            // instead.
            if (lockRegisters > 0)
            {
                if (serialize)
                    queuedRegisters.Add(entry);
                else
                    queuedRegistersNonSerialized.Add(entry);
            }
            else
                DoRegisterNow(entry, serialize ? globalEntries : globalEntriesNonSerialized, serialize ? senderEntries : senderEntriesNonSerialized);
        }

        /// <summary>
        /// The caller does not say which store the handle went into, so both the persisted and the
        /// transient stores are searched.
        /// </summary>
        void IEventManager.Unregister(string eventId, IValidatableObject sender, object handle)
        {
            DoUnregister(eventId, sender, handle, ref lockRegisters, globalEntries, senderEntries);
            DoUnregister(eventId, sender, handle, ref lockRegisters, globalEntriesNonSerialized, senderEntriesNonSerialized);
        }

        /// <summary>
        /// Constructing a manager makes it the process-wide EventManager instance, so the most
        /// recently built one receives all Register and Raise calls. LogStats depends on that
        /// instance being of this type.
        /// </summary>
        public EventManagerServer()
        {
            EventManager._SetInstance(this);
        }

        /// <summary>
        /// One registration. handle is the key Unregister matches with Equals, and action is the
        /// delegate actually invoked, which may be a wrapper around the handler. target is the
        /// object whose validity keeps the entry alive.
        /// </summary>
        public class Entry : IValidatableObject, IValidatableObjectExplicit
        {
            public string eventId;
            public IValidatableObject target, sender;
            public object handle;
            public Delegate action;

            public Entry() { }
            /// <summary>
            /// Produces the label used for profiler samples. A delegate handle gives its declaring
            /// type and method; otherwise the invoked action is named, unless its delegate type
            /// carries the compiler-generated attribute, in which case only the target type is
            /// known.
            /// </summary>
            public override string ToString()
            {
                if (handle is Delegate)
                {
                    var del = (Delegate)handle;
                    return del.Method.DeclaringType.Name + "." + del.Method.Name;
                }

                if (target != null)
                {
                    // This is not hundred percent safe. There could be a 'compiler generated' function in non anonymous scopes as well.
                    var compilerGenerated = TypeUtils.GetCustomAttribute<CompilerGeneratedAttribute>(action.GetType());
                    if (compilerGenerated != null)
                        return target.GetType().Name + ".???";
                }

                return action.Method.DeclaringType.Name + "." + action.Method.Name;
            }

            /// <summary>
            /// An entry counts as alive only while its target is valid and, when it has a sender,
            /// while that sender is valid too.
            /// </summary>
            public bool IsValidExplicit()
            {
                if (!target.IsValid())
                    return false;

                if (sender != null && !sender.IsValid())
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Rebuilt on every DeserializeBlock call, so the list holds exactly these pairs whenever
        /// isIgnored runs.
        /// </summary>
        private void InitIgnoredEvents()
        {
            ignoredEvents = new List<Seltalia.Shared.Pair<string, string>>();

            Pair.Add(ignoredEvents, "AggroCanAttackTracker", "RescanAll");
            Pair.Add(ignoredEvents, "AggroCanAttackTracker.RescanHelper", "Rescan");
            Pair.Add(ignoredEvents, "Brain", "OnBeforeSceneUnloaded");
        }

        /// <summary>
        /// Checks one saved item block and any callback nested inside it. The class name must match
        /// exactly, while the method only needs to end with the given name. When neither matches
        /// here, the search recurses through Action.__Value.Target.Callback, following chained
        /// wrapper callbacks until an invalid or null block ends it with false.
        /// </summary>
        private bool isIgnored(Block block, string className, string methodName)
        {
            // This is the recursion's stopping case: a missing or null child block means the end
            // of the chain.
            if (!block.IsValid || block.IsNull)
                return false;

            var action = block.FindChild("Action");
            var value = action.FindChild("__Value");
            var targetClass = value.FindChild("Class");
            if (targetClass.Value == className)
            {
                var targetMethod = value.FindChild("Method");
                var targetMethodValue = targetMethod.Value;
                if (targetMethodValue != null && targetMethodValue.EndsWith(methodName))
                    return true;
            }

            var target = value.FindChild("Target");
            var callback = target.FindChild("Callback");
            return isIgnored(callback);
        }

        /// <summary>
        /// Returns true if any ignored class and method pair matches the block or one of its nested
        /// callbacks.
        /// </summary>
        private bool isIgnored(Block block)
        {
            foreach (var ignored in ignoredEvents)
            {
                if (isIgnored(block, ignored.First, ignored.Second))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts both save layouts. The dictionary layout from SerializeBlock is read wholesale.
        /// The list-only layout from SerializeBlockToStreamComplete is rebuilt item by item through
        /// DoRegisterNow, which restores the same global and per-sender grouping. Only the
        /// persisted dictionaries are replaced; the transient ones keep their contents.
        /// </summary>
        public void DeserializeBlock(IComponent component, IComponentTemplate original, Block block, SerializationContext context)
        {
            InitIgnoredEvents();
            // The flag defaults to false, so a block without __ListOnlyFormat is treated as the
            // dictionary layout.
            var isListOnlyFormat = Factory<bool>.Instance.DeserializeBlock(block.FindChild("__ListOnlyFormat"), false, context);
            if (!isListOnlyFormat)
            {
                globalEntries = Factory<Dictionary<string, List<Entry>>>.Instance.DeserializeBlock(block.FindChild("GlobalEntries"), new Dictionary<string, List<Entry>>(), context);
                senderEntries = Factory<Dictionary<string, Dictionary<IValidatableObject, List<Entry>>>>.Instance.DeserializeBlock(block.FindChild("SenderEntries"), new Dictionary<string, Dictionary<IValidatableObject, List<Entry>>>(), context);
                return;
            }

            // Fresh dictionaries are created before items are added, so entries from before the
            // load never mix with the loaded ones.
            globalEntries = new Dictionary<string, List<Entry>>();
            senderEntries = new Dictionary<string, Dictionary<IValidatableObject, List<Entry>>>();
            foreach (var itemBlock in block.FindChildren("Item"))
            {
                // Ignored pairs are filtered only for saves whose version is below 5; items in
                // newer saves are all kept.
                if (ServerUtils.CurrentSceneInfo.SaveVersion < 5 && isIgnored(itemBlock))
                    continue;

                Entry entry = null;
                string[] parts;
                int format;
                // Items with a plain string value are compact lines whose first field is a
                // positive format number. Items without a value are full blocks for the generic
                // factory.
                if (itemBlock.Value != null)
                {
                    parts = itemBlock.Value.Split(',');
                    // A value that does not start with a positive integer leaves entry null, and
                    // the item is silently dropped.
                    if (parts.Length >= 2 && int.TryParse(parts[0], out format) && format > 0)
                        entry = ReadCompactFormat(format, parts, itemBlock.Value);
                }
                else
                    entry = Factory<Entry>.Instance.DeserializeBlock(itemBlock, null, context);

                // Every failure path in ReadCompactFormat returns null after logging, so one
                // broken item costs only that handler and the rest of the load continues.
                if (entry != null)
                    DoRegisterNow(entry, globalEntries, senderEntries);
            }
        }

        /// <summary>
        /// Returns the live dictionary itself, so any change made by the caller changes the
        /// manager's state.
        /// </summary>
        public Dictionary<string, List<Entry>> _Editor_GetGlobalEntries()
        {
            return globalEntries;
        }

        public Dictionary<string, Dictionary<IValidatableObject, List<Entry>>> _Editor_GetSenderEntries()
        {
            return senderEntries;
        }

        /// <summary>
        /// Writes the dictionary layout. Because __ListOnlyFormat is absent, DeserializeBlock reads
        /// this back through its first branch.
        /// </summary>
        public Block SerializeBlock(IComponent component, IComponentTemplate original, SerializationContext context, bool fetchDefaultIfNoOriginal)
        {
            // NeverSimple is applied to the empty block before the two children are added.
            var block = Block.Empty.NeverSimple();
            block = block.Add("GlobalEntries", Factory<Dictionary<string, List<Entry>>>.Instance.SerializeBlock(globalEntries, null, false, context));
            block = block.Add("SenderEntries", Factory<Dictionary<string, Dictionary<IValidatableObject, List<Entry>>>>.Instance.SerializeBlock(senderEntries, null, false, context));

            return block;
        }

        /// <summary>
        /// Streams the list-only layout: a component header, the __ListOnlyFormat marker, then one
        /// Item per persisted entry, global entries first and sender entries after. A null writer
        /// runs the same traversal without output.
        /// </summary>
        public void SerializeBlockToStreamComplete(StreamWriter sw, IComponent obj, IComponentTemplate original, SerializationContext context, bool fetchDefaultIfNoOriginal)
        {
            long outerPosition = 0;
            long innerPosition = 0;
            // The two positions are recorded so the header can be discarded if the component turns
            // out to contribute nothing.
            if (sw != null)
            {
                outerPosition = sw.BaseStream.Position;
                Block.WriteSpaces(sw, 2);
                sw.WriteLine(ComponentUtilsServer.GetComponentName(obj));
                Block.WriteSpaces(sw, 2);
                sw.WriteLine('{');
                innerPosition = sw.BaseStream.Position;
                Block.WriteSpaces(sw, 4);
                sw.WriteLine("__ListOnlyFormat = True");
            }

            foreach (var pair in globalEntries)
            {
                foreach (var e in pair.Value)
                {
                    WriteEntry(sw, context, e);
                }
            }

            foreach (var pair in senderEntries)
            {
                foreach (var pair2 in pair.Value)
                {
                    foreach (var e in pair2.Value)
                    {
                        WriteEntry(sw, context, e);
                    }
                }
            }
            if (sw != null)
            {
                // The rewind happens only when an original template exists and defaults are not
                // being forced; otherwise the block is closed even when empty.
                if (sw.BaseStream.Position == innerPosition && original != null && !fetchDefaultIfNoOriginal)
                {
                    // Nothing was written for this component, revert to the outer position
                    sw.BaseStream.Position = outerPosition;
                }
                else
                {
                    Block.WriteSpaces(sw, 2);
                    sw.WriteLine('}');
                }
            }
        }

        /// <summary>
        /// Prefers the compact one-line form and falls back to the generic factory when the entry
        /// cannot be reconstructed from ids and names alone.
        /// </summary>
        private static void WriteEntry(StreamWriter sw, SerializationContext context, Entry e)
        {
            if (TryWriteCompactFormat(sw, context, e))
                return;

            Factory<Entry>.Instance.SerializeBlockToStream(sw, "Item", e, null, false, context, 2);
        }

        /// <summary>
        /// Compact form needs a target that resolves to an entity id: an Entity gives its own Id,
        /// and a component gives its owning entity's Id. Any other target leaves targetId at 0,
        /// which makes both writers refuse. The direct-delegate form is tried before the wrapper
        /// form.
        /// </summary>
        private static bool TryWriteCompactFormat(StreamWriter sw, SerializationContext context, Entry e)
        {
            if (e.action == null || e.target == null)
                return false;

            var targetId = 0;
            var targetEntity = e.target as Entity;
            if (targetEntity != null)
                targetId = targetEntity.Id;
            else
            {
                var targetComponent = e.target as IComponent;
                if (targetComponent != null && targetComponent.Entity != null)
                    targetId = targetComponent.Entity.Id;
            }

            if (TryWriteCompactVersionSimple(sw, e, targetId))
                return true;

            if (TryWriteCompactVersionWrapper(sw, e, targetId))
                return true;

            return false;
        }

        /// <summary>
        /// Handles entries whose invoked delegate is the registered handle itself, bound to the
        /// target. Every check below guarantees that ReadCompactFormat can rebuild the same
        /// delegate from entity id, type name and method name.
        /// </summary>
        private static bool TryWriteCompactVersionSimple(StreamWriter sw, Entry e, int targetId)
        {
            if (targetId == 0) return false;
            // Senders must be entities or components because only an entity id and a component
            // type name are written for them.
            if (e.sender != null && !(e.sender is IComponent) && !(e.sender is Entity)) return false;
            // The handle must be the action itself; if they differ, Unregister could no longer
            // match the handle rebuilt on load.
            if (e.action != e.handle as Delegate) return false;
            if (e.action.Target != e.target) return false;
            // Loading looks methods up by name alone, so overloads on the target type would make
            // the name ambiguous.
            if (!IsOnlyMethod(e.action.Method, e.target.GetType()))
                return false;

            // The type's storage name is written as one comma-separated field, so a name
            // containing a comma would shift every later field when the line is split.
            var storageTarget = TypeUtils.GetStorage(e.target.GetType());
            if (storageTarget.Contains(',')) return false;

            if (sw != null) // Else test serialization only
            {
                var senderEntity = e.sender as Entity;
                var storageSender = String.Empty;
                // An entity sender leaves storageSender empty, which the reader maps back to
                // Entity. A component sender records its type so the reader can fetch the
                // component from its entity.
                if (senderEntity == null && e.sender is IComponent)
                {
                    senderEntity = ((IComponent)e.sender).Entity;
                    storageSender = TypeUtils.GetStorage(e.sender.GetType());
                }

                // Fields after the format number: event id, target entity id inside tildes, target
                // type, method name, sender entity id inside tildes or empty, sender type. For
                // example, a target entity 42 with no sender gives "1,Combat.Revived,~42~,T,M,,"
                // where T and M stand for the type and method.
                sw.WriteLine(string.Format("    Item = 1,{0},~{1}~,{2},{3},{4},{5}", e.eventId, targetId, storageTarget, e.action.Method.Name, senderEntity != null ? "~" + senderEntity.Id + "~" : String.Empty, storageSender));
            }
            return true;
        }

        /// <summary>
        /// Handles entries whose action is a wrapper's CallFunction adapting a shorter handler to
        /// the event's full argument list. Here the unwrapped callback must be the registered
        /// handle, and the event must appear in EventParamTypes so the reader can rebuild the same
        /// wrapper.
        /// </summary>
        private static bool TryWriteCompactVersionWrapper(StreamWriter sw, Entry e, int targetId)
        {
            if (targetId == 0) return false;
            if (e.sender != null && !(e.sender is IComponent) && !(e.sender is Entity)) return false;

            Type[] paramTypes;
            // Without known argument types, the reader could not choose or close a wrapper type,
            // so the entry falls back to the factory form after logging.
            if (!EventParamTypes.TryGetValue(e.eventId, out paramTypes))
            {
                LoggingBase<IComponent>.Error("Found an event {0} without known types. You need to run 'Dungeons/Create Remotes'", e.eventId);
                return false;
            }

            if (e.action == null)
                return false;

            // The wrapper is recovered as the delegate's target object, which exists only when the
            // action was bound to a wrapper instance.
            var wrapper = e.action.Target as ActionXToXWrapper;
            if (wrapper == null)
                return false;

            var del = wrapper.CallbackAsDelegate;
            if (del == null)
            {
                LoggingBase<IComponent>.Error("Found event with missing callback: {0}", e.handle);
                return false;
            }

            // As in the direct form, the unwrapped callback must be both the handle and bound to
            // the entry's target, or the rebuilt entry would not match what was registered.
            if (del != e.handle as Delegate) return false;
            if (del.Target != e.target) return false;
            if (!IsOnlyMethod(del.Method, e.target.GetType()))
                return false;

            var storageTarget = TypeUtils.GetStorage(e.target.GetType());
            if (storageTarget.Contains(',')) return false;

            if (sw != null) // Else test serialization only
            {
                var senderEntity = e.sender as Entity;
                var storageSender = string.Empty;
                // Unlike the direct form, an entity sender is written explicitly as "Entity"; the
                // reader accepts both that and an empty field.
                if (senderEntity == null && e.sender is IComponent)
                {
                    senderEntity = ((IComponent)e.sender).Entity;
                    storageSender = TypeUtils.GetStorage(e.sender.GetType());
                }
                else if (senderEntity != null)
                    storageSender = "Entity";

                // The line layout is identical to the direct form, so the reader tells the two
                // apart only by comparing the method's parameter count with the event's.
                sw.WriteLine(string.Format("    Item = 1,{0},~{1}~,{2},{3},{4},{5}", e.eventId, targetId, storageTarget, del.Method.Name, senderEntity != null ? "~" + senderEntity.Id + "~" : String.Empty, storageSender));
            }
            return true;
        }

        /// <summary>
        /// Rebuilds an Entry from a split compact line. The steps are: resolve the target entity by
        /// id, resolve the type and method by name, take the entity or its component as the target,
        /// check the method's parameters against EventParamTypes, bind a delegate directly or
        /// through a wrapper, then resolve the optional sender. Any failure logs the whole line and
        /// returns null.
        /// </summary>
        private static Entry ReadCompactFormat(int format, string[] parts, string whole)
        {
            if (format == 1)
            {
                var result = new Entry();
                result.eventId = parts[1];

                // The Substring call strips the surrounding tildes, so "~42~" becomes 42.
                var targetId = int.Parse(parts[2].Substring(1, parts[2].Length - 2));
                var targetEntity = World.Get(targetId, true);

                if (targetEntity == null)
                {
                    LoggingBase<IComponent>.Error("Could not deserialize compact Event entry: {0}", whole);
                    return null;
                }

                // A type name that can no longer be resolved means the saved handler cannot be
                // rebound.
                var type = TypeUtils.Get(parts[3]);
                if (type == null)
                {
                    LoggingBase<IComponent>.Error("Could not find type of compact Event entry: {0}", whole);
                    return null;
                }

                MethodInfo del = null;
                Type t = type;
                // Walks up the base types because a non-public method declared on a base class is
                // not returned when a derived type is searched by name.
                while (t != null && del == null)
                {
                    del = t.GetMethod(parts[4], BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
                    t = t.BaseType;
                }
                if (del == null)
                {
                    LoggingBase<IComponent>.Error("Could not find method in compact event entry: {0}", whole);
                    return null;
                }

                // An Entity type means the handler lives on the entity itself; any other type is
                // looked up as a component of that entity.
                result.target = type == typeof (Entity) ? targetEntity : (IValidatableObject)targetEntity.Cmp(type);
                if (result.target == null)
                {
                    LoggingBase<IComponent>.Error("Could not find target component {0} in compact event entry: {1}", type.Name, whole);
                    return null;
                }

                var parameters = del.GetParameters();
                Type[] types;
                if (!EventParamTypes.TryGetValue(result.eventId, out types))
                {
                    LoggingBase<IComponent>.Error("Could not find event parameter for eventId in compact event entry: {0}", whole);
                    return null;
                }
                // ActionTypes has slots only up to four parameters, so a larger handler could not
                // be bound.
                if (parameters.Length > 4)
                {
                    LoggingBase<IComponent>.Error("Too many parameters for event receiver in compact event entry: {0}", whole);
                    return null;
                }
                // A handler may take fewer arguments than the event supplies, since a wrapper
                // drops the extra ones, but never more.
                if (parameters.Length > types.Length)
                {
                    LoggingBase<IComponent>.Error("Could not register function for event {0} which has only {1} parameters when parsing compact event entry: {2}", result.eventId, types.Length, whole);
                    return null;
                }
                // GenericWrappers has no slots for four-argument events, so a shorter handler for
                // such an event is dropped without a log message.
                if ((types.Length == 4) && (parameters.Length < 4))
                    return null;
                // The handler's parameters must equal the event's leading argument types position
                // by position; for example, a one-parameter handler for Combat.Died must take
                // Combat.
                for (var n = 0; n < Math.Min(parameters.Length, types.Length); n++)
                {
                    if (parameters[n].ParameterType != types[n])
                    {
                        LoggingBase<IComponent>.Error("Mismatch in parameter {0} for event receiver in compact event entry: {1}", n, whole);
                        return null;
                    }
                }

                // Picks the binding: a zero-argument event binds to Action, matching counts bind
                // to the closed Action type, and a shorter handler gets a wrapper. The wrapper
                // type is taken from GenericWrappers at 3 * (types.Length - 1) +
                // parameters.Length; for example, a three-argument event with a two-parameter
                // handler uses slot 3 * 2 + 2 = 8.
                if (types.Length == 0)
                    // Action
                    result.action = Delegate.CreateDelegate(typeof(Action), result.target, del);
                else if (parameters.Length == types.Length)
                {
                    // Action<>
                    var actionType = ActionTypes[parameters.Length];
                    // Closing the generic type with the handler's own parameter types yields
                    // exactly the Action type that the matching Raise overload casts to.
                    actionType = actionType.MakeGenericType(parameters.Select(w => w.ParameterType).ToArray());

                    result.action = Delegate.CreateDelegate(actionType, result.target, del);
                }
                else
                {
                    // Wrapper
                    var wrapperType = GenericWrappers[3 * (types.Length - 1) + parameters.Length];
                    // The wrapper is closed over the event's full argument types, so its
                    // CallFunction has the signature Raise will cast to.
                    var realWrapper = wrapperType.MakeGenericType(types);

                    var realAction = ActionTypes[parameters.Length];

                    Delegate realDelegate = null;
                    // The inner delegate matches the handler's own shorter signature; a
                    // parameterless handler binds to the plain Action.
                    if (parameters.Length > 0)
                    {
                        realAction = realAction.MakeGenericType(parameters.Select(w => w.ParameterType).ToArray());
                        realDelegate = Delegate.CreateDelegate(realAction, result.target, del);
                    }
                    else
                        realDelegate = Delegate.CreateDelegate(typeof(Action), result.target, del);

                    // The wrapper is created through its constructor that takes the inner delegate
                    // type.
                    var wrapperConstructor = realWrapper.GetConstructor(new Type[] { realAction });
                    var wrapperObject = (ActionXToXWrapper)wrapperConstructor.Invoke(new object[] { realDelegate });

                    // The stored action is the wrapper's CallFunction, so Raise invokes the
                    // wrapper and the wrapper invokes the handler.
                    result.action = wrapperObject.CallFunction;
                }
                // Both writers require handle to equal the invoked delegate, so the rebuilt entry
                // uses the action itself as its unregister key.
                result.handle = result.action;

                // An empty sender field means the entry goes to globalEntries when DoRegisterNow
                // stores it.
                if (!string.IsNullOrEmpty(parts[5]))
                {
                    var senderEntity = World.Get(int.Parse(parts[5].Substring(1, parts[5].Length - 2)), true);
                    if (senderEntity == null)
                    {
                        LoggingBase<IComponent>.Error("Could not find sender in compact event entry: {0}", whole);
                        return null;
                    }
                    if (parts[6] == "Entity")
                        result.sender = senderEntity;
                    else
                    {
                        // An empty type field, as written by the direct form, also resolves to
                        // Entity.
                        var senderType = !string.IsNullOrEmpty(parts[6]) ? TypeUtils.Get(parts[6]) : typeof (Entity);
                        if (senderType == null)
                        {
                            LoggingBase<IComponent>.Error("Could not find component type of compact event entry: {0}", whole);
                            return null;
                        }

                        result.sender = senderType == typeof(Entity) ? senderEntity : (IValidatableObject)senderEntity.Cmp(senderType);
                        if (result.sender == null)
                        {
                            LoggingBase<IComponent>.Error("Could not find component of entity {0} of compact event entry: {1}", senderEntity, whole);
                            return null;
                        }
                    }
                }

                return result;
            }

            // Only format 1 is known; any other positive number is logged and the item is skipped.
            LoggingBase<IComponent>.Error("Unknown compact event entry: {0}", whole);
            return null;
        }

        /// <summary>
        /// Returns false when the type has another method with the same name but a different
        /// parameter list. ReadCompactFormat finds methods by name only, so such a name could not
        /// be resolved back to one method.
        /// </summary>
        private static bool IsOnlyMethod(MethodInfo m, Type type)
        {
            foreach (var method in type.GetMethods())
            {
                if (m.Name == method.Name)
                {
                    if ((m != method) && (!Utils.ArrayEquals(m.GetParameters(), method.GetParameters())))
                    {
                        LoggingBase<IComponent>.Warn("Event target {0}.{1} is not the only method named {1}. Cannot use compact save format. Consider renaming all other methods.", type.Name, m.Name);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Puts an entry into the given pair: no sender means the global list for its event id,
        /// otherwise the list under event id and then sender, creating the inner dictionary on
        /// first use. Duplicates are not checked, so registering the same handler twice makes it
        /// fire twice.
        /// </summary>
        static void DoRegisterNow(Entry e, Dictionary<string, List<Entry>> globalEntries, Dictionary<string, Dictionary<IValidatableObject, List<Entry>>> senderEntries)
        {
            if (e.sender == null)
                globalEntries.AddToList(e.eventId, e);
            else
            {
                Dictionary<IValidatableObject, List<Entry>> list;
                if (!senderEntries.TryGetValue(e.eventId, out list))
                    senderEntries.Add(e.eventId, list = new Dictionary<IValidatableObject, List<Entry>>());

                list.AddToList(e.sender, e);
            }
        }

        /// <summary>
        /// Removes matching handles from one store's list for the given event and sender. Entries
        /// whose target has become invalid are removed on the same pass. While a raise holds the
        /// lock, slots are only nulled, and DoRaiseS later compacts the lists it raised on.
        /// </summary>
        static void DoUnregister(string eventId, IValidatableObject sender, object handle, ref int lockRegisters, Dictionary<string, List<Entry>> globalEntries, Dictionary<string, Dictionary<IValidatableObject, List<Entry>>> senderEntries)
        {
            List<Entry> list;
            Dictionary<IValidatableObject, List<Entry>> senderDictionary = null;
            // A null sender selects the global list and a non-null sender selects that sender's
            // list; unknown ids or senders end the call with nothing to do.
            if (sender == null)
            {
                if (!globalEntries.TryGetValue(eventId, out list))
                    return;
            }
            else
            {
                if (!senderEntries.TryGetValue(eventId, out senderDictionary))
                    return;

                if (!senderDictionary.TryGetValue(sender, out list))
                    return;
            }

            // Switched null to removed, so it does not affect any loops.
            var anyRemaining = false;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == null)
                    continue;

                // Handles are compared with Equals, so two separately created delegates for the
                // same method on the same target both match and both are removed.
                if (Equals(list[i].handle, handle) || ((list[i].target != null) && !list[i].target.IsValid()))
                    list[i] = null;
                else
                    anyRemaining = true;
            }

            // With no raise running, the list can shrink right away without disturbing any
            // iteration.
            if (lockRegisters == 0)
            {
                if (anyRemaining)
                {
                    // Clean if there are remaining entries. Else nothing will overwrite hence keep to skip invalid entries
                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        if (list[i] == null)
                            list.RemoveAt(i);
                    }
                }
                else
                {
                    // Remove lists and all references to them
                    if (sender == null)
                        globalEntries.Remove(eventId);
                    else
                    {
                        senderDictionary.Remove(sender);
                        if (senderDictionary.Count == 0)
                            senderEntries.Remove(eventId);
                    }
                }
            }
        }

        /// <summary>
        /// Records which sender list needs compaction and the inner dictionary holding it, so an
        /// emptied list can be removed from its sender dictionary and an emptied dictionary from
        /// its event map.
        /// </summary>
        public struct SenderCleanupInfo
        {
            public string eventId;
            public IValidatableObject sender;
            public List<Entry> entries;
            public Dictionary<IValidatableObject, List<Entry>> entriesBySender;
        }

        /// <summary>
        /// Invokes each live handler in one list in index order. Slots that are null or whose
        /// target is invalid are nulled in place and reported through needsCleanup, so the list
        /// length never changes while the loop runs.
        /// </summary>
        [DebuggerNonUserCode]
        private void ProcessEventListRaise(List<Entry> list, IValidatableObject sender, Action<object> raiseFn, ref bool validSender, ref bool needsCleanup)
        {
            if (list == null)
                return;

            // Only check if we ever careful about the sender object's liveness (our contract is to make sure all senders are alive when we are attempting to raise events).
            for (int i = 0; i < list.Count; i++)
            {
                // Once the sender is found invalid, validSender stays false for the rest of this
                // call and, through the ref, for the later list pass in DoRaiseS, so every
                // remaining entry visited is nulled instead of called.
                if (validSender && sender != null) // Refresh the sender each round to go fully dynamic this way (and don't just rely on the initial liveness when we entered the method)
                    validSender = sender.IsValid();

                var handler = list[i];
                if (handler == null)
                    needsCleanup = true;
                else
                {
                    if (!validSender || !handler.target.IsValid())
                    {
                        list[i] = null;
                        needsCleanup = true;
                    }
                    else
                    {
                        ProfilerBeginCall(handler);
                        // One failing handler is logged against its target and does not stop the
                        // remaining handlers from running.
                        try
                        {
                            raiseFn(handler.action); // Could modify the list we are raising the event on!
                        }
                        catch (Exception ex)
                        {
                            LoggingBase<IComponent>.Error(handler.target, ex);
                        }
                        ProfilerEndSample(handler);
                        // Reading the slot again after the call catches a handler that
                        // unregistered itself or a neighbour during its own invocation.
                        if (list[i] == null)
                            needsCleanup = true;
                    }
                }
            }
        }

        /// <summary>
        /// Profiler samples are named with Entry.ToString, so the begin and end calls for one
        /// handler use the same label.
        /// </summary>
        private static void ProfilerBeginCall(Entry e)
        {
            ProfilerShared.Start(ProfilerType.ServerGameLogic, e.ToString());
        }

        private static void ProfilerEndSample(Entry e)
        {
            ProfilerShared.Stop(ProfilerType.ServerGameLogic, e.ToString());
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift the indexes still to be visited.
        /// </summary>
        private static void CleanNullEntries(List<Entry> list)
        {
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (list[i] == null)
                    list.RemoveAt(i);
            }
        }

        /// <summary>
        /// Raises on the persisted store first, then the transient one; each call locks and flushes
        /// on its own.
        /// </summary>
        [DebuggerNonUserCode]
        private void DoRaise(string eventId, IValidatableObject sender, Action<object> raiseFn)
        {
            DoRaiseS(eventId, sender, raiseFn, globalEntries, senderEntries);
            DoRaiseS(eventId, sender, raiseFn, globalEntriesNonSerialized, senderEntriesNonSerialized);
        }

        /// <summary>
        /// Collects the global list and, for a valid sender, that sender's list, and raises
        /// sender-specific handlers before global ones. While lockRegisters is raised, nested Raise
        /// calls from inside handlers only defer their cleanup. When the count returns to zero,
        /// this call compacts every list recorded for cleanup and then applies the queued
        /// registrations.
        /// </summary>
        [DebuggerNonUserCode]
        private void DoRaiseS(string eventId, IValidatableObject sender, Action<object> raiseFn, Dictionary<string, List<Entry>> globalEntries, Dictionary<string, Dictionary<IValidatableObject, List<Entry>>> senderEntries)
        {
            ProfilerShared.Start(ProfilerType.ServerGameLogic, "Event " + eventId);
            List<Entry> globalList;
            globalEntries.TryGetValue(eventId, out globalList);
            List<Entry> senderList = null;
            Dictionary<IValidatableObject, List<Entry>> senderDictionary = null;
            // Sender-specific lists are only looked up for a valid sender.
            if (sender.IsValid() && senderEntries.TryGetValue(eventId, out senderDictionary))
                senderDictionary.TryGetValue(sender, out senderList);
            // Returning early here skips the lock, so a raise with no listeners never flushes
            // lists or queues left pending by others.
            if ((globalList == null) && (senderList == null))
            {
                ProfilerShared.Stop(ProfilerType.ServerGameLogic, "Event " + eventId);
                return;
            }

            var needsCleanupGlobalList = false;
            var needsCleanupSenderList = false;
            var validSender = true;

            // The decrement sits in a finally block so the count stays balanced even if raising
            // throws past the per-handler catch.
            lockRegisters++;
            try
            {
                ProcessEventListRaise(senderList, sender, raiseFn, ref validSender, ref needsCleanupSenderList);
                if (needsCleanupSenderList)
                {
                    needsCleanupSender.Add(new SenderCleanupInfo { entries = senderList, eventId = eventId, sender = sender, entriesBySender = senderDictionary });
                }

                ProcessEventListRaise(globalList, sender, raiseFn, ref validSender, ref needsCleanupGlobalList);
                if (needsCleanupGlobalList)
                {
                    needsCleanupGlobal.Add(new KeyValuePair<string, List<Entry>>(eventId, globalList));
                }
            }
            finally
            {
                lockRegisters--;
            }

            // Only the outermost raise performs cleanup. Inner raises leave their lists on the
            // shared cleanup lists, so no list is compacted while an outer loop is still iterating
            // it.
            if (lockRegisters == 0)
            {
                foreach (var info in needsCleanupSender)
                {
                    CleanNullEntries(info.entries);
                    if (info.entries.Count == 0)
                    {
                        // An emptied sender list is removed from its dictionary; if that empties
                        // the dictionary, the event id is removed as well.
                        info.entriesBySender.Remove(info.sender);
                        if (info.entriesBySender.Count == 0)
                        {
                            // The record does not say which store the dictionary came from, so
                            // both maps are tried, and RemoveIfSame removes the key only where
                            // that exact instance is stored.
                            RemoveIfSame(this.senderEntries, info.eventId, info.entriesBySender);
                            RemoveIfSame(senderEntriesNonSerialized, info.eventId, info.entriesBySender);
                        }
                    }
                }

                needsCleanupSender.Clear();

                foreach (var pair in needsCleanupGlobal)
                {
                    CleanNullEntries(pair.Value);
                    if (pair.Value.Count == 0)
                    {
                        RemoveIfSame(this.globalEntries, pair.Key, pair.Value);
                        RemoveIfSame(globalEntriesNonSerialized, pair.Key, pair.Value);
                    }
                }

                needsCleanupGlobal.Clear();

                // Queued entries are applied only after compaction, so they are never placed into
                // lists that still contain null slots from this raise.
                foreach (var entry in queuedRegisters)
                {
                    // Entries whose target or sender became invalid while they waited are dropped
                    // instead of registered.
                    if ((entry.target == null || entry.target.IsValid()) && (entry.sender == null || entry.sender.IsValid()))
                        DoRegisterNow(entry, this.globalEntries, this.senderEntries);
                }

                queuedRegisters.Clear();

                foreach (var entry in queuedRegistersNonSerialized)
                {
                    if ((entry.target == null || entry.target.IsValid()) && (entry.sender == null || entry.sender.IsValid()))
                        DoRegisterNow(entry, globalEntriesNonSerialized, senderEntriesNonSerialized);
                }

                queuedRegistersNonSerialized.Clear();
            }
            ProfilerShared.Stop(ProfilerType.ServerGameLogic, "Event " + eventId);
        }

        /// <summary>
        /// Removes the key only when it still maps to this exact instance, so a list registered
        /// under the same id in the other store is left untouched.
        /// </summary>
        private static void RemoveIfSame<T>(Dictionary<string, T> map, string key, T value) where T : class
        {
            T current;
            if (map.TryGetValue(key, out current) && current == value)
                map.Remove(key);
        }

        [DebuggerNonUserCode]
        public void Raise(string eventId, IValidatableObject sender)
        {
            // Each overload wraps its arguments in a closure that casts the stored delegate to the
            // exact Action type. A handler bound with a different signature makes the cast throw,
            // and ProcessEventListRaise catches and logs that per handler.
            DoRaise(eventId, sender, delegate(object a) { ((Action)a)(); });
        }

        [DebuggerNonUserCode]
        public void Raise<P1>(string eventId, IValidatableObject sender, P1 param1)
        {
            DoRaise(eventId, sender, (a) => ((Action<P1>)a)(param1));
        }

        [DebuggerNonUserCode]
        public void Raise<P1, P2>(string eventId, IValidatableObject sender, P1 param1, P2 param2)
        {
            DoRaise(eventId, sender, (a) => ((Action<P1, P2>)a)(param1, param2));
        }

        [DebuggerNonUserCode]
        public void Raise<P1, P2, P3>(string eventId, IValidatableObject sender, P1 param1, P2 param2, P3 param3)
        {
            DoRaise(eventId, sender, (a) => ((Action<P1, P2, P3>)a)(param1, param2, param3));
        }

        [DebuggerNonUserCode]
        public void Raise<P1, P2, P3, P4>(string eventId, IValidatableObject sender, P1 param1, P2 param2, P3 param3, P4 param4)
        {
            DoRaise(eventId, sender, (a) => ((Action<P1, P2, P3, P4>)a)(param1, param2, param3, param4));
        }

        /// <summary>
        /// Decides whether the periodic sweep keeps an object: a non-destroyed entity, or a
        /// component whose entity is not destroyed, is kept even if IsValid is false. Any other
        /// object falls back to IsValid.
        /// </summary>
        static bool ValidOrNotDestroyed(IValidatableObject obj)
        {
            // If the target was just created in this frame flush, then its not considered to be valid (it has no identifier yet)
            // Since we just need to avoid to call callbacks on destroyed objects, we check if the object is part of the world

            var entity = obj as Entity;
            if (entity != null && entity.Lifetime != Seltalia.Server.Entity.LifetimeEn.Destroyed)
                return true;

            var component = obj as IComponent;
            if (component != null && component.Entity != null && component.Entity.Lifetime != Seltalia.Server.Entity.LifetimeEn.Destroyed)
                return true;

            if (obj.IsValid())
                return true;

            return false;
        }

        /// <summary>
        /// Sweeps one per-sender dictionary: a dead sender drops its whole list, while a live
        /// sender loses only null or dead-target entries. Senders left with empty lists are removed
        /// after the loop, because a dictionary cannot be changed while it is being enumerated.
        /// </summary>
        private static void ClearInvalidTargets(Dictionary<IValidatableObject, List<Entry>> dict)
        {
            var removeCache = new List<IValidatableObject>();

            foreach (var pair in dict)
            {
                if (!ValidOrNotDestroyed(pair.Key))
                    removeCache.Add(pair.Key);
                else
                {
                    for (var i = pair.Value.Count - 1; i >= 0; i--)
                    {
                        if (pair.Value[i] == null || !ValidOrNotDestroyed(pair.Value[i].target))
                            pair.Value.RemoveAt(i);
                    }

                    if (pair.Value.Count == 0) removeCache.Add(pair.Key);
                }
            }

            foreach (var key in removeCache)
                dict.Remove(key);
        }

        /// <summary>
        /// Same sweep for a global map: null or dead-target entries are removed, and ids whose
        /// lists end up empty are deleted after enumeration.
        /// </summary>
        private static void ClearInvalidTargets(Dictionary<string, List<Entry>> dict)
        {
            var removeCache = new List<string>();

            foreach (var pair in dict)
            {
                for (var i = pair.Value.Count - 1; i >= 0; i--)
                {
                    if (pair.Value[i] == null || !ValidOrNotDestroyed(pair.Value[i].target))
                        pair.Value.RemoveAt(i);
                }

                if (pair.Value.Count == 0) removeCache.Add(pair.Key);
            }

            foreach (var key in removeCache)
                dict.Remove(key);
        }

        /// <summary>
        /// Removes entries directly with RemoveAt, so the asserts require that no raise is
        /// iterating and no queued registration is pending. Passing true sweeps only the persisted
        /// store.
        /// </summary>
        public void ClearInvalidAll(bool serializableOnly)
        {
            LoggingBase<IComponent>.Assert(lockRegisters == 0);
            LoggingBase<IComponent>.Assert(queuedRegisters.Count == 0);
            LoggingBase<IComponent>.Assert(queuedRegistersNonSerialized.Count == 0);
            DoClearInvalidAll(globalEntries, senderEntries);

            if (!serializableOnly)
                DoClearInvalidAll(globalEntriesNonSerialized, senderEntriesNonSerialized);
        }

        /// <summary>
        /// Sweeps global lists first, then each event's sender dictionary, and finally removes
        /// events that have no senders left.
        /// </summary>
        private static void DoClearInvalidAll(Dictionary<string, List<Entry>> globalEntries, Dictionary<string, Dictionary<IValidatableObject, List<Entry>>> senderEntries)
        {
            ClearInvalidTargets(globalEntries);

            // Now simplify the sender map for faster lookups.
            var removeCache = new List<string>();
            foreach (var pair in senderEntries)
            {
                ClearInvalidTargets(pair.Value);
                if (pair.Value.Count == 0) removeCache.Add(pair.Key);
            }

            foreach (var key in removeCache)
                senderEntries.Remove(key);
        }

        /// <summary>
        /// Rate-limits the full sweep. The first 99 calls only count; from the 100th call on, a
        /// sweep runs when timeLeft exceeds 0.005, and it runs anyway once the count passes 200.
        /// For example, with timeLeft always 0 the sweep runs on the 201st call, after which the
        /// counter restarts at 0.
        /// </summary>
        public void ClearInvalidCheck(float timeLeft)
        {
            lastCheckFrameCounter++;

            if (lastCheckFrameCounter < 100)
                return;
    
            if (timeLeft > 0.005 || lastCheckFrameCounter > 200)
            {
                ClearInvalidAll(false);
                lastCheckFrameCounter = 0;
            }
        }

        /// <summary>
        /// Reads the shared EventManager instance, which the constructor set, and casts it to this
        /// type.
        /// </summary>
        public static string LogStats(bool full = false, string file = null, bool csv = false)
        {
            return ((EventManagerServer)EventManager.instance)._LogStats(full, file, csv);
        }

        /// <summary>
        /// Builds counts of keys, valid entries and total entries for both persisted maps, plus one
        /// line per list when full is set. The csv flag switches to comma-separated lines.
        /// Transient maps are not included.
        /// </summary>
        public string _LogStats(bool full, string file, bool csv)
        {
            var b = new StringBuilder();
            b.AppendLine("globalEntries: keys=" + globalEntries.Count + " valid=" + globalEntries.Values.Sum(c => c.Count(a => a.IsValid())) + " total=" + globalEntries.Values.Sum(c => c.Count));
            if (full)
            {
                foreach (var e in globalEntries)
                    b.AppendFormat(!csv ? "  {0}: valid={1} total={2}\n" : "{0},{1},{2}\n", e.Key, e.Value.Count(a => a.IsValid()), e.Value.Count);
            }

            // On the sender side, validSender and totalSender count senders, while valid and total
            // count their entries.
            b.AppendLine("senderEntries: validSender=" + senderEntries.Values.Sum(c => c.Count(a => a.Key.IsValid())) + " totalSender=" + senderEntries.Values.Sum(c => c.Count) + " valid=" + senderEntries.Values.Sum(c => c.Values.Sum(a => a.Count(e => e.IsValid()))) + " total=" + senderEntries.Values.Sum(c => c.Values.Sum(a => a.Count)));
            if (full)
            {
                foreach (var e in senderEntries)
                    foreach (var i in e.Value)
                        b.AppendFormat(!csv ? "  {0}.{1}: valid={2} total={3}\n" : "{0}.{1},{2},{3}\n", i.Key, e.Key, i.Value.Count(a => a.IsValid()), i.Value.Count);
            }
            var stats = b.ToString();

            // Stats are appended to the given file, and the same text is returned either way.
            if (file != null)
                System.IO.File.AppendAllText(file, stats);

            return stats;
        }
    }
}
