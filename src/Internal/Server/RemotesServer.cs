/*
 * Builds the server-side lookup tables that turn numeric ids into remote-call targets and
 * synchronized component fields, and answers lookups against them. InitServer fills three static
 * dictionaries once: RPC id to call-target info, resolved component type to component id, and
 * resolved component type to a list of per-field synch entries. The private Add helpers do the
 * inserting. The public getters only read, so they return null or 0 until InitServer has run, and
 * only GetAllSynchInfos starts that run itself. Type lookups match the exact runtime type, so
 * inherited fields are registered again under each derived class name that needs them.
 */
using System;
using System.Collections.Generic;

namespace Seltalia.Internal.Server
{
    /// <summary>
    /// Static registry with no instances. Its tables live for the whole process once filled, and
    /// nothing in this class removes or replaces an entry after InitServer adds it.
    /// </summary>
    public static class RemotesServer
    {
        /// <summary>
        /// Guards InitServer so the tables are filled at most once. It starts false, is only ever
        /// set to true and is never reset, so any InitServer call after the first is a no-op.
        /// </summary>
        private static bool IsInitialized;
        /// <summary>
        /// Maps an RPC id to its call target. Entries are built as RPCTargetInfoServer but stored
        /// and returned through the shared RPCTargetInfo type, so callers of GetRpcTargetInfo see
        /// only that shared surface unless they cast.
        /// </summary>
        private static Dictionary<ushort, Seltalia.Internal.Shared.RPCTargetInfo> rpcTargetInfos = new Dictionary<ushort, Internal.Shared.RPCTargetInfo>();
        /// <summary>
        /// Maps an exact component type to the synch entries registered under it, in registration
        /// order. One type can hold several entries for one field: DesmodiFight gets AttackSkill
        /// under 61522, 3225 and 24698. One id can also appear in the lists of many types.
        /// </summary>
        private static Dictionary<Type, List<SynchInfoServer>> synchInfoServerTypeMap = new Dictionary<Type, List<SynchInfoServer>>();
        /// <summary>
        /// Maps an exact component type to its component synch id. Only types that TypeUtils.Get
        /// resolves get an entry. Each type holds a single id, because Dictionary.Add rejects a
        /// repeated key.
        /// </summary>
        private static Dictionary<Type, ushort> synchCompTypeMap = new Dictionary<Type, ushort>();

        /// <summary>
        /// Registers one remote call under its numeric id. rpcName, className and methodName go
        /// into the entry unchanged. The table is keyed by rpcID alone, so the strings play no part
        /// in lookup here.
        /// </summary>
        private static void AddRPCTargetInfo(ushort rpcID, string rpcName, string className, string methodName)
        {
            // Dictionary.Add throws ArgumentException on a repeated rpcID, so each id passed here
            // has to be distinct. IsInitialized is already true by this point, so such a throw
            // leaves the table partly filled, and a later InitServer call returns early instead of
            // finishing it.
            rpcTargetInfos.Add(rpcID, new RPCTargetInfoServer(rpcID, rpcName, className, methodName));
        }
        /// <summary>
        /// Maps a class name to a component synch id by first resolving the name to a runtime Type.
        /// The table stores the Type, not the name, so later lookups go by type identity.
        /// </summary>
        private static void AddSynchComp(ushort synchCompID, string dervClassName)
        {
            var synchOwnerType = Seltalia.Shared.TypeUtils.Get(dervClassName);
            // A name TypeUtils.Get can't resolve yields null, and the id is dropped without any
            // error, so GetComponentSynchID later returns 0 for that class. A type that resolves
            // twice would make Dictionary.Add throw.
            if (synchOwnerType != null)
                synchCompTypeMap.Add(synchOwnerType, synchCompID);
        }
        /// <summary>
        /// Adds one synchronized field to the list of its owning class. declClassName names the
        /// declaring class. All four strings are passed to CreateSynchInfoServer, and dervClassName
        /// alone decides which list receives the entry.
        /// </summary>
        private static void AddSynchServer(ushort synchID, string declClassName, string exactPropertyName, string implClassName, string dervClassName)
        {
            var synchInfo = SynchInfoServer.CreateSynchInfoServer(synchID, declClassName, exactPropertyName, implClassName, dervClassName);
            // When CreateSynchInfoServer returns null, the call adds nothing. If a derived type
            // has no other successful entry, no list is created for it either, so
            // GetSynchInfoListForComponent returns null for that type.
            if (synchInfo == null)
                return;
            // The owner type is resolved again from dervClassName and used without a null check,
            // so this name has to resolve here. A null key reaching TryGetValue makes Dictionary
            // throw ArgumentNullException.
            var synchOwnerType = Seltalia.Shared.TypeUtils.Get(dervClassName);
            List<SynchInfoServer> synchInfoServerForType;
            // Get-or-create step: the first entry for a type creates and stores its list, and
            // later entries append to that same list object. For example, the three
            // CommonBrainData fields registered for HordeCommonBrainData create its list, and
            // thirst and beerBarrels then extend it to five entries.
            if (!synchInfoServerTypeMap.TryGetValue(synchOwnerType, out synchInfoServerForType))
            {
                synchInfoServerForType = new List<SynchInfoServer>();
                synchInfoServerTypeMap.Add(synchOwnerType, synchInfoServerForType);
            }
            // List.Add does not check for repeats, so registering the same synchID twice for one
            // type would put it in the list twice. The order of calls in InitServer is the order
            // in which callers see the entries.
            synchInfoServerForType.Add(synchInfo);
        }
        /// <summary>
        /// Looks up a call target by id. When the id is absent, TryGetValue leaves info at its
        /// default, so an unknown id, or any id before InitServer has run, comes back as null
        /// rather than throwing.
        /// </summary>
        public static Internal.Shared.RPCTargetInfo GetRpcTargetInfo(ushort rpcID)
        {
            Internal.Shared.RPCTargetInfo info;
            rpcTargetInfos.TryGetValue(rpcID, out info);
            return info;
        }
        /// <summary>
        /// Returns the component synch id for an exact type. An unregistered type, a type related
        /// by inheritance to a registered one, or any type before InitServer yields 0. None of the
        /// component ids registered in InitServer is 0, so 0 can be read as not registered.
        /// </summary>
        public static ushort GetComponentSynchID(Type type)
        {
            ushort synchID;
            synchCompTypeMap.TryGetValue(type, out synchID);
            return synchID;
        }
        /// <summary>
        /// Returns the live list held in the registry, not a copy, so adding or removing items
        /// through it changes what later callers and GetAllSynchInfos see. Unknown types, and all
        /// types before InitServer, give null. Matching is by exact type, so base-class fields
        /// appear only if they were registered under this exact class name.
        /// </summary>
        public static List<SynchInfoServer> GetSynchInfoListForComponent(Type type)
        {
            List<SynchInfoServer> list;
            synchInfoServerTypeMap.TryGetValue(type, out list);
            return list;
        }
        /// <summary>
        /// Every registered synch prototype; RemotesClient reads the wire types of the ids from
        /// them.
        /// </summary>
        internal static IEnumerable<SynchInfoServer> GetAllSynchInfos()
        {
            // This method is an iterator, so InitServer runs on the first MoveNext of the returned
            // sequence, not when the method is called. Calling it without enumerating the result
            // fills nothing.
            InitServer();
            // Lists come out in Dictionary enumeration order, and entries within a list in
            // registration order. Ids shared across types repeat: 24698
            // (FightActivity.AttackSkill) sits in eight type lists, so it can be yielded up to
            // eight times, once for each owning type.
            foreach (var list in synchInfoServerTypeMap.Values)
                foreach (var info in list)
                    yield return info;
        }
        /// <summary>
        /// Fills all three tables in one pass: RPC targets first, then component ids, then
        /// per-field synch entries. The three groups write to separate dictionaries and none reads
        /// another, so moving a group only changes the order of entries inside each synch list.
        /// </summary>
        public static void InitServer()
        {
            if (IsInitialized)
                return;
            // The flag is set before any registration, so a re-entrant call made while the tables
            // are being filled returns at once. It does not add the same keys again and hit the
            // duplicate-key throw in Dictionary.Add.
            IsInitialized = true;
            // Each RPC registration pairs a numeric id with a "Class.Method" string and with that
            // class and method name given separately. Ids are written in decimal or hexadecimal
            // with no fixed pattern; only their numeric value matters as the ushort key.
            AddRPCTargetInfo(8721, "CinematicsManager.UserCanceledCinematics", "CinematicsManager", "UserCanceledCinematics");
            AddRPCTargetInfo(11956, "Combat.CheatMakeInvulnerable", "Combat", "CheatMakeInvulnerable");
            // Ids 154 and 155 are registered in reverse order. Insertion order into a Dictionary
            // has no effect on lookup, so the order of these RPC lines can change freely.
            AddRPCTargetInfo(155, "ConsoleServer.GetCompletions", "ConsoleServer", "GetCompletions");
            AddRPCTargetInfo(154, "ConsoleServer.Run", "ConsoleServer", "Run");
            AddRPCTargetInfo(11559, "DigManager.AddTiles", "DigManager", "AddTiles");
            AddRPCTargetInfo(11454, "DigManager.RemoveTiles", "DigManager", "RemoveTiles");
            AddRPCTargetInfo(10285, "EvilHandInteractable.Click", "EvilHandInteractable", "Click");
            AddRPCTargetInfo(8869, "EvilHandPickup.CancelPickup", "EvilHandPickup", "CancelPickup");
            AddRPCTargetInfo(8748, "EvilHandPickup.FirePutdown", "EvilHandPickup", "FirePutdown");
            AddRPCTargetInfo(9545, "EvilHandPickup.RetrieveEvilInterest", "EvilHandPickup", "RetrieveEvilInterest");
            AddRPCTargetInfo(0x2abe, "EvilHandPickup.FirePutdownFinished", "EvilHandPickup", "FirePutdownFinished");
            AddRPCTargetInfo(12228, "EvilHandPickup.EvilHandIsNear", "EvilHandPickup", "EvilHandIsNear");
            AddRPCTargetInfo(12233, "EvilLaughterRingMenuItem.Laugh", "EvilLaughterRingMenuItem", "Laugh");
            AddRPCTargetInfo(8747, "EvilnessManager.GiveEvilnessCheat", "EvilnessManager", "GiveEvilnessCheat");
            // FillManager also has a component id and two synch fields (marked, markedButIllegal)
            // further down. This RPC entry is found by id alone and has no link to those tables.
            AddRPCTargetInfo(11783, "FillManager.ToggleMarkFilled", "FillManager", "ToggleMarkFilled");
            AddRPCTargetInfo(11138, "GameOverManager.CheatWinGame", "GameOverManager", "CheatWinGame");
            AddRPCTargetInfo(10643, "GameOverManager.CheatLoseGame", "GameOverManager", "CheatLoseGame");
            AddRPCTargetInfo(0x2580, "Gimmick.BuildGimmick", "Gimmick", "BuildGimmick");
            AddRPCTargetInfo(10715, "IdleManager.Idled", "IdleManager", "Idled");
            // The NetworkServer calls use small ids, mixing decimal literals (70, 64, 80) with
            // hexadecimal ones. A new id in this range must differ from each of them, or the Add
            // in AddRPCTargetInfo throws.
            AddRPCTargetInfo(70, "NetworkServer.KickPlayer", "NetworkServer", "KickPlayer");
            AddRPCTargetInfo(64, "NetworkServer.MovePlayer", "NetworkServer", "MovePlayer");
            AddRPCTargetInfo(0x41, "NetworkServer.SetFaction", "NetworkServer", "SetFaction");
            AddRPCTargetInfo(0x48, "NetworkServer.SetColorIndex", "NetworkServer", "SetColorIndex");
            AddRPCTargetInfo(0x47, "NetworkServer.SetReadyInLobby", "NetworkServer", "SetReadyInLobby");
            AddRPCTargetInfo(0x43, "NetworkServer.SetScene", "NetworkServer", "SetScene");
            AddRPCTargetInfo(0x44, "NetworkServer.SetGameSettings", "NetworkServer", "SetGameSettings");
            AddRPCTargetInfo(0x51, "NetworkServer.BootServerMap", "NetworkServer", "BootServerMap");
            AddRPCTargetInfo(0x52, "NetworkServer.BootServerSaveGame", "NetworkServer", "BootServerSaveGame");
            AddRPCTargetInfo(0x58, "NetworkServer.StartGame", "NetworkServer", "StartGame");
            AddRPCTargetInfo(80, "NetworkServer.StartGameWithBootParam", "NetworkServer", "StartGameWithBootParam");
            AddRPCTargetInfo(0x53, "NetworkServer.PlayerHasLoadedMap", "NetworkServer", "PlayerHasLoadedMap");
            AddRPCTargetInfo(0x54, "NetworkServer.ForceStartGame", "NetworkServer", "ForceStartGame");
            AddRPCTargetInfo(0x60, "NetworkServer.ShutdownServer", "NetworkServer", "ShutdownServer");
            AddRPCTargetInfo(0x70, "NetworkServer.SetServerSpeed", "NetworkServer", "SetServerSpeed");
            AddRPCTargetInfo(0x71, "NetworkServer.DoOneServerStep", "NetworkServer", "DoOneServerStep");
            AddRPCTargetInfo(0x55, "NetworkServer.DoSaveGame", "NetworkServer", "DoSaveGame");
            AddRPCTargetInfo(0x56, "NetworkServer.DeleteSaveGame", "NetworkServer", "DeleteSaveGame");
            AddRPCTargetInfo(0x42, "NetworkServer.ScanAvailableScenes", "NetworkServer", "ScanAvailableScenes");
            AddRPCTargetInfo(0x57, "NetworkServer.ReloadConfig", "NetworkServer", "ReloadConfig");
            AddRPCTargetInfo(0x49, "NetworkServer.IngameChatMessage", "NetworkServer", "IngameChatMessage");
            AddRPCTargetInfo(10146, "NotificationManager.DeleteNotification", "NotificationManager", "DeleteNotification");
            AddRPCTargetInfo(11882, "PlayerStats.DoUpgradeFromMenu", "PlayerStats", "DoUpgradeFromMenu");
            AddRPCTargetInfo(8285, "RingMenuItem.OnClick", "RingMenuItem", "OnClick");
            AddRPCTargetInfo(9842, "Room.RemoveRoom", "Room", "RemoveRoom");
            AddRPCTargetInfo(9304, "Room.RemoveGimmick", "Room", "RemoveGimmick");
            AddRPCTargetInfo(0x238f, "Room.CreateOrAdd", "Room", "CreateOrAdd");
            AddRPCTargetInfo(9051, "RoomCollection.SetSelectedWorkstation", "RoomCollection", "SetSelectedWorkstation");
            AddRPCTargetInfo(8479, "RoomCollection.SelectNextWorkstation", "RoomCollection", "SelectNextWorkstation");
            AddRPCTargetInfo(10011, "RoomCollection.SelectPreviousWorkstation", "RoomCollection", "SelectPreviousWorkstation");
            // RtsControlledActivity has RPC entries here and a synch field (isControllable) below.
            // The RPC table is keyed by id and the synch tables by resolved type, so sharing a
            // class name causes no clash.
            AddRPCTargetInfo(8413, "RtsControlledActivity.MoveOrder", "RtsControlledActivity", "MoveOrder");
            AddRPCTargetInfo(0x212c, "RtsControlledActivity.SetOrder", "RtsControlledActivity", "SetOrder");
            AddRPCTargetInfo(9857, "RTSSelectionManager.SetRtsSelection", "RTSSelectionManager", "SetRtsSelection");
            AddRPCTargetInfo(9795, "ServerEvilHand.SetPosition", "ServerEvilHand", "SetPosition");
            AddRPCTargetInfo(9391, "ServerEvilHand.TryPickup", "ServerEvilHand", "TryPickup");
            AddRPCTargetInfo(10722, "ServerEvilHand.TryDrop", "ServerEvilHand", "TryDrop");
            AddRPCTargetInfo(8514, "ServerEvilHand.FireUnit", "ServerEvilHand", "FireUnit");
            AddRPCTargetInfo(9643, "Skill.QueryCouldPerform", "Skill", "QueryCouldPerform");
            AddRPCTargetInfo(11511, "Skill.Cancel", "Skill", "Cancel");
            AddRPCTargetInfo(10879, "Skill.ToggleAutoCast", "Skill", "ToggleAutoCast");
            AddRPCTargetInfo(9139, "Skill.SetAutoCast", "Skill", "SetAutoCast");
            AddRPCTargetInfo(8681, "Skill.ExecuteAll", "Skill", "ExecuteAll");
            AddRPCTargetInfo(0x2bc0, "SpellManager.FillManaCheat", "SpellManager", "FillManaCheat");
            AddRPCTargetInfo(9977, "ThroneRoomSpawner.CancelOneToBeSpawned", "ThroneRoomSpawner", "CancelOneToBeSpawned");
            AddRPCTargetInfo(9696, "TreasureManager.FillGoldCheat", "TreasureManager", "FillGoldCheat");
            AddRPCTargetInfo(12242, "WorkshopManager.FillWorkshopsCheat", "WorkshopManager", "FillWorkshopsCheat");
            AddRPCTargetInfo(9460, "WorldImpl.SpawnCheat", "WorldImpl", "SpawnCheat");
            // Component ids, one per class name, resolved through TypeUtils.Get. These ids live in
            // their own dictionary, so a value can equal an RPC or field id without conflict.
            // ArenaRelaxGimmick gets an id but no field registrations below, so for its type
            // GetComponentSynchID is nonzero while GetSynchInfoListForComponent returns null.
            AddSynchComp(27443, "ArenaRelaxGimmick");
            AddSynchComp(4326, "ArmoryManager");
            AddSynchComp(9552, "ArmoryWorkstation");
            AddSynchComp(47162, "Attachable");
            AddSynchComp(0x6a31, "Attack");
            AddSynchComp(18225, "AutoResurrectAtThroneRoom");
            AddSynchComp(33788, "BeerManager");
            AddSynchComp(32411, "BounceAsideWhenCreated");
            // Each class that needs a component id is listed under its own name.
            // GetComponentSynchID matches exact types, so a class left out here reads 0 even when
            // a class it derives from is listed.
            AddSynchComp(4995, "Brain");
            AddSynchComp(63439, "Brewery");
            AddSynchComp(18006, "BringCurrency");
            AddSynchComp(33241, "BringCurrencyBackToRoom");
            AddSynchComp(6047, "BringLoot");
            AddSynchComp(30598, "Buff");
            AddSynchComp(18207, "BuffManager");
            AddSynchComp(33214, "BuildCost");
            AddSynchComp(36933, "BuildGimmickItem");
            AddSynchComp(59421, "BuildRoomItem");
            AddSynchComp(5852, "CanBuildOverGimmick");
            AddSynchComp(54673, "CancelResearchItem");
            AddSynchComp(6432, "CarriedTreasure");
            AddSynchComp(44279, "CleanRestingPlace");
            AddSynchComp(18181, "Combat");
            AddSynchComp(50756, "CommonBrainData");
            AddSynchComp(6730, "Constants");
            AddSynchComp(24348, "CrystalMiningWorkstation");
            AddSynchComp(24588, "CurrencyManagerBase");
            AddSynchComp(9462, "CurrencyPile");
            AddSynchComp(28358, "DemigodBossFightActivity");
            AddSynchComp(43279, "DemonCommonBrainData");
            AddSynchComp(5905, "DemonWorshipAndHealingBrain");
            AddSynchComp(57730, "DesmodiFight");
            AddSynchComp(7444, "DialogManager");
            AddSynchComp(51813, "DigBrain");
            AddSynchComp(29198, "DigManager");
            AddSynchComp(25995, "Door");
            AddSynchComp(61900, "Draggable");
            AddSynchComp(11761, "Energy");
            AddSynchComp(13190, "EvilHandInteractable");
            AddSynchComp(49370, "EvilHandPickup");
            AddSynchComp(14595, "EvilLaughterRingMenuItem");
            AddSynchComp(61623, "EvilnessManager");
            AddSynchComp(49599, "EvilnessReward");
            AddSynchComp(53154, "EvilShrine");
            AddSynchComp(24033, "FarseerBody");
            AddSynchComp(19034, "FightActivity");
            AddSynchComp(23631, "FillManager");
            AddSynchComp(20072, "FillRoomItem");
            AddSynchComp(32692, "FillTileBrain");
            AddSynchComp(49845, "FlagPole");
            AddSynchComp(26958, "FogOfWarUncover");
            AddSynchComp(3294, "FortifyWallBrain");
            // 0xfa0e and the other hexadecimal ids in this block are ordinary ushort values.
            // Rewriting one in decimal changes nothing as long as the value stays the same.
            AddSynchComp(0xfa0e, "Gate");
            AddSynchComp(41462, "GettingSlapped");
            AddSynchComp(56906, "Gimmick");
            AddSynchComp(0xfb45, "GoblinAssassinFight");
            AddSynchComp(58853, "GoldDigBrain");
            AddSynchComp(4010, "GoldReward");
            AddSynchComp(61081, "GuardRoom");
            AddSynchComp(19677, "HealingBrain");
            AddSynchComp(0x77ff, "HeroicPerkDescription");
            AddSynchComp(58970, "HiringInfo");
            AddSynchComp(57392, "HordeCommonBrainData");
            AddSynchComp(58850, "HordeName");
            AddSynchComp(0x2b2, "HospitalBed");
            AddSynchComp(61141, "IdlePlayAnimationAtLocation");
            AddSynchComp(30469, "ImpersonateManager");
            AddSynchComp(43241, "Interactable");
            AddSynchComp(54366, "Library");
            AddSynchComp(52653, "LocaName");
            AddSynchComp(43108, "Location");
            AddSynchComp(54737, "Loot");
            AddSynchComp(20650, "ManaCrystal");
            AddSynchComp(44648, "MenuHotkey");
            AddSynchComp(13643, "MissionGoalManager");
            AddSynchComp(7845, "MonsterArmory");
            AddSynchComp(26379, "MonsterDrinkBeer");
            AddSynchComp(41363, "MonsterHelpResurrect");
            AddSynchComp(51330, "MonsterInstructor");
            AddSynchComp(42520, "MonsterLibrary");
            AddSynchComp(45566, "MonsterMotivator");
            AddSynchComp(18094, "MonsterOnStrike");
            AddSynchComp(0x830b, "MonsterPayday");
            AddSynchComp(41958, "MonsterProduction");
            AddSynchComp(23189, "MonsterProductionBase");
            AddSynchComp(29541, "MonsterTraining");
            AddSynchComp(41185, "MonsterTrainingGenericTierItem");
            AddSynchComp(43666, "MonsterTrainingItem");
            AddSynchComp(49524, "MonsterTrainingProvider");
            AddSynchComp(39512, "MonsterWorkshop");
            AddSynchComp(53016, "Mover");
            AddSynchComp(0x625, "NeedsHealingWhenKilled");
            AddSynchComp(20305, "PaydayCounter");
            AddSynchComp(0x1a08, "PerkLevelUpBasicCombat");
            AddSynchComp(8547, "PerkLevelUpBasicProduction");
            AddSynchComp(0xd692, "PixieAugustinusFightBrain");
            AddSynchComp(22939, "PlayerFightActivity");
            AddSynchComp(57659, "PlayerStats");
            AddSynchComp(25359, "PraiseTheLord");
            AddSynchComp(48242, "PrefabReference");
            AddSynchComp(4295, "ProducedResearchItem");
            AddSynchComp(31919, "ProductionCleanProductionOutput");
            AddSynchComp(14166, "ProductionWalkBetweenWorkplaces");
            AddSynchComp(0x34b0, "Projectile");
            AddSynchComp(7941, "Region");
            AddSynchComp(18101, "RelaxBeatWorker");
            AddSynchComp(29163, "ResearchItem");
            AddSynchComp(0x48d8, "ResearchItemBuff");
            AddSynchComp(48576, "ResearchStation");
            AddSynchComp(13952, "RestingPlace");
            AddSynchComp(52740, "ResurrectOnSpecificShrine");
            AddSynchComp(32993, "ResurrectWhenKilled");
            AddSynchComp(0x142a, "Reward");
            AddSynchComp(44119, "RingMenuItem");
            AddSynchComp(61051, "RingMenuManager");
            AddSynchComp(22713, "RingMenuProvider");
            AddSynchComp(13964, "RingMenuProviderManager");
            AddSynchComp(26622, "Room");
            AddSynchComp(30400, "RoomCollection");
            AddSynchComp(43115, "RtsControlledActivity");
            AddSynchComp(59922, "RtsDefend");
            AddSynchComp(34153, "RtsOrderItem");
            AddSynchComp(35047, "RTSSelectionManager");
            AddSynchComp(21062, "RtsSkillItem");
            AddSynchComp(63297, "SacrificeToActivateMonsterInstructor");
            AddSynchComp(30296, "ServerAnimation");
            AddSynchComp(24499, "ServerEvilHand");
            AddSynchComp(0x214, "ServerNavAgent");
            AddSynchComp(59990, "SkeletonFight");
            AddSynchComp(54664, "Skill");
            AddSynchComp(55660, "SkillCanBeRecastByHoldingMouse");
            AddSynchComp(12893, "SkillCooldown");
            AddSynchComp(16019, "SkillCostEnergy");
            AddSynchComp(47412, "SkillCostMana");
            AddSynchComp(65095, "SkillIncreasingDamagePerSecond");
            AddSynchComp(24139, "SkillInsideSameRoom");
            AddSynchComp(58374, "SkillMaster");
            AddSynchComp(47570, "SkillNeedsResearch");
            AddSynchComp(53014, "SkillPermanentActive");
            AddSynchComp(12668, "SkillTargetAnywhere");
            AddSynchComp(0x60ba, "SkillTargetChain");
            AddSynchComp(12463, "SkillTargetEnemyUnit");
            AddSynchComp(41640, "SkillTargetFriendlyUnit");
            AddSynchComp(50123, "SkillTargetSelf");
            AddSynchComp(24990, "SkillTargetSensor");
            AddSynchComp(46795, "SkillTargetSensorImproveByResearch");
            AddSynchComp(18874, "SkillToggleable");
            AddSynchComp(22603, "SpawnItem");
            AddSynchComp(25780, "SpellManager");
            AddSynchComp(0xae87, "SubMenuItem");
            AddSynchComp(20607, "SummonedMonster");
            AddSynchComp(25526, "ThroneRoom");
            AddSynchComp(0x1494, "ThroneRoomSpawner");
            AddSynchComp(55116, "TierUpgradeItem");
            AddSynchComp(22654, "TileArea");
            AddSynchComp(43130, "TileManager");
            AddSynchComp(9196, "Trap");
            AddSynchComp(19882, "TrapIndyBrain");
            AddSynchComp(46459, "TreasureManager");
            AddSynchComp(58134, "Treasury");
            AddSynchComp(60742, "TrollRockThrowerFight");
            AddSynchComp(24874, "TutorialManager");
            AddSynchComp(5345, "UndeadCommonBrainData");
            // Unit has a component id but no AddSynchServer line names it as the receiving class,
            // so its field-list lookup returns null while its component id lookup succeeds.
            AddSynchComp(22133, "Unit");
            AddSynchComp(49646, "UnitActionProvider");
            AddSynchComp(7879, "UnitSpawnerImmediatelyInRandomCircle");
            AddSynchComp(25691, "UnitType");
            AddSynchComp(49656, "VictoryReward");
            AddSynchComp(14266, "WorkerBuildGimmick");
            AddSynchComp(58309, "WorkerHealMonster");
            AddSynchComp(13522, "Workshop");
            AddSynchComp(0x3c53, "WorkshopManager");
            AddSynchComp(11542, "Workstation");
            // Field registrations take five arguments: synchID, declaring class, field or property
            // name, implementing class, and the class whose list receives the entry. When all
            // three class names match, the field belongs to that class itself; all nine
            // ServerAnimation fields here land in one list.
            AddSynchServer(23828, "ServerAnimation", "allowIdleAnimation", "ServerAnimation", "ServerAnimation");
            AddSynchServer(0xfc90, "ServerAnimation", "currentAnimationPartner", "ServerAnimation", "ServerAnimation");
            AddSynchServer(11302, "ServerAnimation", "currentDragged", "ServerAnimation", "ServerAnimation");
            AddSynchServer(57314, "ServerAnimation", "currentAnimationPartnerLookAt", "ServerAnimation", "ServerAnimation");
            AddSynchServer(34715, "ServerAnimation", "scriptLookAtTarget", "ServerAnimation", "ServerAnimation");
            AddSynchServer(12760, "ServerAnimation", "specialAnimation", "ServerAnimation", "ServerAnimation");
            AddSynchServer(6265, "ServerAnimation", "specialAnimationOnce", "ServerAnimation", "ServerAnimation");
            AddSynchServer(58931, "ServerAnimation", "globalAnimationSpeed", "ServerAnimation", "ServerAnimation");
            AddSynchServer(17279, "ServerAnimation", "animationAssignmentId", "ServerAnimation", "ServerAnimation");
            AddSynchServer(20569, "Attachable", "parent", "Attachable", "Attachable");
            AddSynchServer(37239, "Attack", "IsRanged", "Attack", "Attack");
            AddSynchServer(31320, "Attack", "ApproximatelyTotalDamage", "Attack", "Attack");
            // Combat gets ten field entries with distinct ids. The order of these calls, Health
            // first and vulnerabilities last, is the order GetSynchInfoListForComponent returns
            // them for the Combat type.
            AddSynchServer(51862, "Combat", "Health", "Combat", "Combat");
            AddSynchServer(0xe153, "Combat", "Alive", "Combat", "Combat");
            AddSynchServer(43461, "Combat", "armor", "Combat", "Combat");
            AddSynchServer(36454, "Combat", "maxHealth", "Combat", "Combat");
            AddSynchServer(64472, "Combat", "ignored", "Combat", "Combat");
            AddSynchServer(19881, "Combat", "isInvisible", "Combat", "Combat");
            AddSynchServer(0x568b, "Combat", "isGhost", "Combat", "Combat");
            AddSynchServer(28057, "Combat", "stunned", "Combat", "Combat");
            AddSynchServer(1780, "Combat", "weaponDrawn", "Combat", "Combat");
            AddSynchServer(36640, "Combat", "vulnerabilities", "Combat", "Combat");
            // From here on, the declaring class FightActivity differs from the receiving class.
            // DesmodiFight receives AttackSkill three times, under 61522, 3225 and 24698, plus
            // inFight under 20988. Each call makes a separate entry, so its list holds four items
            // when each create succeeds.
            AddSynchServer(61522, "FightActivity", "AttackSkill", "FightActivity", "DesmodiFight");
            AddSynchServer(3225, "FightActivity", "AttackSkill", "FightActivity", "DesmodiFight");
            AddSynchServer(24698, "FightActivity", "AttackSkill", "FightActivity", "DesmodiFight");
            AddSynchServer(20988, "FightActivity", "inFight", "FightActivity", "DesmodiFight");
            // Here implClassName is GoblinAssassinFight rather than FightActivity, unlike the
            // DesmodiFight lines above. The same id 3225 is therefore registered with a different
            // implementing class depending on the owner, and the SkeletonFight and
            // TrollRockThrowerFight lines below follow this pattern.
            AddSynchServer(3225, "FightActivity", "AttackSkill", "GoblinAssassinFight", "GoblinAssassinFight");
            AddSynchServer(24698, "FightActivity", "AttackSkill", "GoblinAssassinFight", "GoblinAssassinFight");
            AddSynchServer(20988, "FightActivity", "inFight", "FightActivity", "GoblinAssassinFight");
            AddSynchServer(3225, "FightActivity", "AttackSkill", "FightActivity", "PlayerFightActivity");
            AddSynchServer(24698, "FightActivity", "AttackSkill", "FightActivity", "PlayerFightActivity");
            AddSynchServer(20988, "FightActivity", "inFight", "FightActivity", "PlayerFightActivity");
            AddSynchServer(3225, "FightActivity", "AttackSkill", "SkeletonFight", "SkeletonFight");
            // useBow is inserted between the inherited AttackSkill entries, so the SkeletonFight
            // list runs 3225, 43918, 24698, 20988. Code that relies on list position has to follow
            // this exact call order.
            AddSynchServer(43918, "SkeletonFight", "useBow", "SkeletonFight", "SkeletonFight");
            AddSynchServer(24698, "FightActivity", "AttackSkill", "SkeletonFight", "SkeletonFight");
            AddSynchServer(20988, "FightActivity", "inFight", "FightActivity", "SkeletonFight");
            AddSynchServer(3225, "FightActivity", "AttackSkill", "TrollRockThrowerFight", "TrollRockThrowerFight");
            AddSynchServer(30428, "TrollRockThrowerFight", "isSieged", "TrollRockThrowerFight", "TrollRockThrowerFight");
            AddSynchServer(11483, "TrollRockThrowerFight", "minimumRangeWhenSieged", "TrollRockThrowerFight", "TrollRockThrowerFight");
            AddSynchServer(24698, "FightActivity", "AttackSkill", "TrollRockThrowerFight", "TrollRockThrowerFight");
            AddSynchServer(20988, "FightActivity", "inFight", "FightActivity", "TrollRockThrowerFight");
            AddSynchServer(22994, "BounceAsideWhenCreated", "bounceTargetPosition", "BounceAsideWhenCreated", "BounceAsideWhenCreated");
            // Inherited fields are repeated for each subclass: anger, boredom and dept keep ids
            // 21166, 20201 and 45758 for CommonBrainData and again for HordeCommonBrainData,
            // DemonCommonBrainData and UndeadCommonBrainData. The list map is keyed by exact type,
            // so dropping one of these repeats would hide that field for that subclass alone.
            AddSynchServer(21166, "CommonBrainData", "anger", "CommonBrainData", "CommonBrainData");
            AddSynchServer(20201, "CommonBrainData", "boredom", "CommonBrainData", "CommonBrainData");
            AddSynchServer(45758, "CommonBrainData", "dept", "CommonBrainData", "CommonBrainData");
            AddSynchServer(21166, "CommonBrainData", "anger", "CommonBrainData", "HordeCommonBrainData");
            AddSynchServer(20201, "CommonBrainData", "boredom", "CommonBrainData", "HordeCommonBrainData");
            AddSynchServer(45758, "CommonBrainData", "dept", "CommonBrainData", "HordeCommonBrainData");
            AddSynchServer(62691, "HordeCommonBrainData", "thirst", "HordeCommonBrainData", "HordeCommonBrainData");
            AddSynchServer(26424, "HordeCommonBrainData", "beerBarrels", "HordeCommonBrainData", "HordeCommonBrainData");
            AddSynchServer(21166, "CommonBrainData", "anger", "CommonBrainData", "DemonCommonBrainData");
            AddSynchServer(20201, "CommonBrainData", "boredom", "CommonBrainData", "DemonCommonBrainData");
            AddSynchServer(45758, "CommonBrainData", "dept", "CommonBrainData", "DemonCommonBrainData");
            AddSynchServer(21394, "DemonCommonBrainData", "worship", "DemonCommonBrainData", "DemonCommonBrainData");
            AddSynchServer(21166, "CommonBrainData", "anger", "CommonBrainData", "UndeadCommonBrainData");
            AddSynchServer(20201, "CommonBrainData", "boredom", "CommonBrainData", "UndeadCommonBrainData");
            AddSynchServer(45758, "CommonBrainData", "dept", "CommonBrainData", "UndeadCommonBrainData");
            AddSynchServer(58680, "UndeadCommonBrainData", "resting", "UndeadCommonBrainData", "UndeadCommonBrainData");
            AddSynchServer(25659, "UndeadCommonBrainData", "restingPoints", "UndeadCommonBrainData", "UndeadCommonBrainData");
            AddSynchServer(35444, "Interactable", "cursor", "Interactable", "Interactable");
            AddSynchServer(0xe9a, "Mover", "Speed", "Mover", "Mover");
            AddSynchServer(20681, "Mover", "BaseSpeed", "Mover", "Mover");
            AddSynchServer(5648, "Mover", "MaxSpeed", "Mover", "Mover");
            AddSynchServer(0xfba2, "Mover", "immobilized", "Mover", "Mover");
            AddSynchServer(0xbba, "PaydayCounter", "nextPaydayTime", "PaydayCounter", "PaydayCounter");
            AddSynchServer(21286, "PaydayCounter", "blocked", "PaydayCounter", "PaydayCounter");
            // activityInfo is the only entry for the Brain type itself. The Brain-named classes
            // further down register their own fields under their own names, since nothing copies
            // base-class entries into another list.
            AddSynchServer(40085, "Brain", "activityInfo", "Brain", "Brain");
            AddSynchServer(24698, "FightActivity", "AttackSkill", "FightActivity", "FightActivity");
            AddSynchServer(20988, "FightActivity", "inFight", "FightActivity", "FightActivity");
            AddSynchServer(30264, "HealingBrain", "isActiveHealing", "HealingBrain", "HealingBrain");
            // isActiveHealing keeps id 30264 for both HealingBrain and
            // DemonWorshipAndHealingBrain. This gives two separate entries with the same id in two
            // different lists.
            AddSynchServer(30264, "HealingBrain", "isActiveHealing", "HealingBrain", "DemonWorshipAndHealingBrain");
            AddSynchServer(18284, "HiringInfo", "focusPoints", "HiringInfo", "HiringInfo");
            AddSynchServer(53346, "HiringInfo", "MonsterSpawnIndex", "HiringInfo", "HiringInfo");
            // MonsterArmory receives PointsPerMinutePerkBonusFactor under three ids (62092, 35452,
            // 45581) and activeWorking under three (8241, 59969, 35472). The ids 35452, 43493,
            // 28105, 0x628d and 59969 recur for each MonsterProductionBase-derived name below,
            // while the first pair of ids differs from class to class.
            AddSynchServer(62092, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterArmory");
            AddSynchServer(8241, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterArmory");
            AddSynchServer(35452, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterArmory");
            AddSynchServer(43493, "MonsterProductionBase", "JobTitle", "MonsterProductionBase", "MonsterArmory");
            AddSynchServer(28105, "MonsterProductionBase", "JobDescription", "MonsterProductionBase", "MonsterArmory");
            AddSynchServer(0x628d, "MonsterProductionBase", "hasJob", "MonsterProductionBase", "MonsterArmory");
            AddSynchServer(59969, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterArmory");
            AddSynchServer(45581, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterArmory");
            AddSynchServer(35472, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterArmory");
            AddSynchServer(45806, "MonsterDrinkBeer", "drinkBeerBarrel", "MonsterDrinkBeer", "MonsterDrinkBeer");
            AddSynchServer(48378, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterHelpResurrect");
            AddSynchServer(13315, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterHelpResurrect");
            AddSynchServer(35452, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterHelpResurrect");
            AddSynchServer(43493, "MonsterProductionBase", "JobTitle", "MonsterProductionBase", "MonsterHelpResurrect");
            AddSynchServer(28105, "MonsterProductionBase", "JobDescription", "MonsterProductionBase", "MonsterHelpResurrect");
            AddSynchServer(0x628d, "MonsterProductionBase", "hasJob", "MonsterProductionBase", "MonsterHelpResurrect");
            AddSynchServer(59969, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterHelpResurrect");
            AddSynchServer(18833, "MonsterInstructor", "trainee", "MonsterInstructor", "MonsterInstructor");
            AddSynchServer(24839, "MonsterInstructor", "isActive", "MonsterInstructor", "MonsterInstructor");
            AddSynchServer(18427, "SacrificeToActivateMonsterInstructor", "sacrifice", "SacrificeToActivateMonsterInstructor", "SacrificeToActivateMonsterInstructor");
            AddSynchServer(62655, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterLibrary");
            AddSynchServer(1438, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterLibrary");
            AddSynchServer(35452, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterLibrary");
            AddSynchServer(43493, "MonsterProductionBase", "JobTitle", "MonsterProductionBase", "MonsterLibrary");
            AddSynchServer(28105, "MonsterProductionBase", "JobDescription", "MonsterProductionBase", "MonsterLibrary");
            AddSynchServer(0x628d, "MonsterProductionBase", "hasJob", "MonsterProductionBase", "MonsterLibrary");
            AddSynchServer(59969, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterLibrary");
            AddSynchServer(45581, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterLibrary");
            AddSynchServer(35472, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterLibrary");
            AddSynchServer(13861, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterMotivator");
            AddSynchServer(49732, "MonsterMotivator", "currentMotivationVictim", "MonsterMotivator", "MonsterMotivator");
            AddSynchServer(32969, "MonsterMotivator", "activeMotivating", "MonsterMotivator", "MonsterMotivator");
            AddSynchServer(62328, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterMotivator");
            AddSynchServer(35452, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterMotivator");
            AddSynchServer(43493, "MonsterProductionBase", "JobTitle", "MonsterProductionBase", "MonsterMotivator");
            AddSynchServer(28105, "MonsterProductionBase", "JobDescription", "MonsterProductionBase", "MonsterMotivator");
            AddSynchServer(0x628d, "MonsterProductionBase", "hasJob", "MonsterProductionBase", "MonsterMotivator");
            AddSynchServer(59969, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterMotivator");
            AddSynchServer(51421, "MonsterOnStrike", "strikeOnPosition", "MonsterOnStrike", "MonsterOnStrike");
            AddSynchServer(10599, "MonsterOnStrike", "reason", "MonsterOnStrike", "MonsterOnStrike");
            AddSynchServer(51857, "MonsterPayday", "EffectiveSalary", "MonsterPayday", "MonsterPayday");
            AddSynchServer(43193, "MonsterPayday", "fetchGoldVariation", "MonsterPayday", "MonsterPayday");
            // MonsterProductionBase registers its own five fields under the shared ids.
            // MonsterProduction then gets the same five plus 45581 and 35472, the same extra pair
            // that MonsterArmory and MonsterLibrary carry.
            AddSynchServer(35452, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterProductionBase");
            AddSynchServer(43493, "MonsterProductionBase", "JobTitle", "MonsterProductionBase", "MonsterProductionBase");
            AddSynchServer(28105, "MonsterProductionBase", "JobDescription", "MonsterProductionBase", "MonsterProductionBase");
            AddSynchServer(0x628d, "MonsterProductionBase", "hasJob", "MonsterProductionBase", "MonsterProductionBase");
            AddSynchServer(59969, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterProductionBase");
            AddSynchServer(35452, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterProduction");
            AddSynchServer(43493, "MonsterProductionBase", "JobTitle", "MonsterProductionBase", "MonsterProduction");
            AddSynchServer(28105, "MonsterProductionBase", "JobDescription", "MonsterProductionBase", "MonsterProduction");
            AddSynchServer(0x628d, "MonsterProductionBase", "hasJob", "MonsterProductionBase", "MonsterProduction");
            AddSynchServer(59969, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterProduction");
            AddSynchServer(45581, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterProduction");
            AddSynchServer(35472, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterProduction");
            AddSynchServer(63948, "MonsterTraining", "CurrentTotalTrainingTime", "MonsterTraining", "MonsterTraining");
            AddSynchServer(16921, "MonsterTraining", "currentTraining", "MonsterTraining", "MonsterTraining");
            // MonsterWorkshop carries the largest set in this group: the five shared ids, then
            // 45581 and 35472, then 30975 and 31070. That makes nine entries, with
            // PointsPerMinutePerkBonusFactor and activeWorking each appearing three times.
            AddSynchServer(35452, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterWorkshop");
            AddSynchServer(43493, "MonsterProductionBase", "JobTitle", "MonsterProductionBase", "MonsterWorkshop");
            AddSynchServer(28105, "MonsterProductionBase", "JobDescription", "MonsterProductionBase", "MonsterWorkshop");
            AddSynchServer(0x628d, "MonsterProductionBase", "hasJob", "MonsterProductionBase", "MonsterWorkshop");
            AddSynchServer(59969, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterWorkshop");
            AddSynchServer(45581, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterWorkshop");
            AddSynchServer(35472, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterWorkshop");
            AddSynchServer(30975, "MonsterProductionBase", "PointsPerMinutePerkBonusFactor", "MonsterProductionBase", "MonsterWorkshop");
            AddSynchServer(31070, "MonsterProductionBase", "activeWorking", "MonsterProductionBase", "MonsterWorkshop");
            // NeedsHealingWhenKilled's three fields are registered here for itself and again
            // further down, with the same ids 55310, 24400 and 59590, for
            // ResurrectOnSpecificShrine.
            AddSynchServer(55310, "NeedsHealingWhenKilled", "timeResurrection", "NeedsHealingWhenKilled", "NeedsHealingWhenKilled");
            AddSynchServer(24400, "NeedsHealingWhenKilled", "currentlyResurrectingShrine", "NeedsHealingWhenKilled", "NeedsHealingWhenKilled");
            AddSynchServer(59590, "NeedsHealingWhenKilled", "currentlyDragged", "NeedsHealingWhenKilled", "NeedsHealingWhenKilled");
            AddSynchServer(34377, "RelaxBeatWorker", "currentlyBeatingUpWorker", "RelaxBeatWorker", "RelaxBeatWorker");
            AddSynchServer(56758, "RelaxBeatWorker", "currentlyBeatingUpWorkerAnimationId", "RelaxBeatWorker", "RelaxBeatWorker");
            AddSynchServer(43263, "ResurrectWhenKilled", "resurrectionSpot", "ResurrectWhenKilled", "ResurrectWhenKilled");
            AddSynchServer(41558, "ResurrectWhenKilled", "playSpawnAfterResurrect", "ResurrectWhenKilled", "ResurrectWhenKilled");
            AddSynchServer(52675, "AutoResurrectAtThroneRoom", "waitUntil", "AutoResurrectAtThroneRoom", "AutoResurrectAtThroneRoom");
            AddSynchServer(8327, "AutoResurrectAtThroneRoom", "resurrecting", "AutoResurrectAtThroneRoom", "AutoResurrectAtThroneRoom");
            AddSynchServer(17024, "ProductionWalkBetweenWorkplaces", "PlayAnimationId", "ProductionWalkBetweenWorkplaces", "ProductionWalkBetweenWorkplaces");
            AddSynchServer(34971, "ProductionWalkBetweenWorkplaces", "workingLocation", "ProductionWalkBetweenWorkplaces", "ProductionWalkBetweenWorkplaces");
            AddSynchServer(20094, "ProductionCleanProductionOutput", "currentCarryAmount", "ProductionCleanProductionOutput", "ProductionCleanProductionOutput");
            AddSynchServer(40715, "Projectile", "targetLocation", "Projectile", "Projectile");
            AddSynchServer(39039, "Projectile", "targetPosition", "Projectile", "Projectile");
            AddSynchServer(14338, "Projectile", "speed", "Projectile", "Projectile");
            AddSynchServer(23387, "Projectile", "effectOnImpact", "Projectile", "Projectile");
            AddSynchServer(0x4ff3, "RtsControlledActivity", "isControllable", "RtsControlledActivity", "RtsControlledActivity");
            AddSynchServer(13605, "RtsDefend", "holded", "RtsDefend", "RtsDefend");
            AddSynchServer(0xe10, "Energy", "Remaining", "Energy", "Energy");
            AddSynchServer(41214, "Energy", "max", "Energy", "Energy");
            AddSynchServer(24984, "Skill", "isRunning", "Skill", "Skill");
            AddSynchServer(0x38df, "Skill", "Master", "Skill", "Skill");
            AddSynchServer(0x956c, "Skill", "IsStandardAttack", "Skill", "Skill");
            AddSynchServer(0x26da, "Skill", "AllowAutoCast", "Skill", "Skill");
            AddSynchServer(36053, "Skill", "isAutoCast", "Skill", "Skill");
            AddSynchServer(65025, "Skill", "projectileSpeed", "Skill", "Skill");
            AddSynchServer(54130, "Skill", "multiSelectionCastMode", "Skill", "Skill");
            AddSynchServer(10173, "SkillCostEnergy", "EnergyCost", "SkillCostEnergy", "SkillCostEnergy");
            AddSynchServer(24989, "SkillCostMana", "ManaCost", "SkillCostMana", "SkillCostMana");
            AddSynchServer(62242, "SkillNeedsResearch", "Research", "SkillNeedsResearch", "SkillNeedsResearch");
            AddSynchServer(0x6c7d, "SkillCooldown", "cooldown", "SkillCooldown", "SkillCooldown");
            AddSynchServer(42359, "SkillCooldown", "nextTimeAvailable", "SkillCooldown", "SkillCooldown");
            AddSynchServer(27286, "SkillIncreasingDamagePerSecond", "appliedStages", "SkillIncreasingDamagePerSecond", "SkillIncreasingDamagePerSecond");
            AddSynchServer(0xcb44, "SkillTargetSensor", "visualRadius", "SkillTargetSensor", "SkillTargetSensor");
            // visualRadius is registered under 0xcb44 for SkillTargetSensor,
            // SkillTargetSensorImproveByResearch and SkillInsideSameRoom. The latter two also get
            // a second id (59250 and 20210) for the same field, so each of their lists holds two
            // entries for one property.
            AddSynchServer(0xcb44, "SkillTargetSensor", "visualRadius", "SkillTargetSensor", "SkillTargetSensorImproveByResearch");
            AddSynchServer(59250, "SkillTargetSensor", "visualRadius", "SkillTargetSensor", "SkillTargetSensorImproveByResearch");
            AddSynchServer(250, "SkillTargetChain", "choosenTargets", "SkillTargetChain", "SkillTargetChain");
            AddSynchServer(0xcb44, "SkillTargetSensor", "visualRadius", "SkillTargetSensor", "SkillInsideSameRoom");
            AddSynchServer(20210, "SkillTargetSensor", "visualRadius", "SkillTargetSensor", "SkillInsideSameRoom");
            AddSynchServer(0x2bd, "SkillMaster", "skills", "SkillMaster", "SkillMaster");
            AddSynchServer(62693, "IdlePlayAnimationAtLocation", "animationName", "IdlePlayAnimationAtLocation", "IdlePlayAnimationAtLocation");
            AddSynchServer(24698, "FightActivity", "AttackSkill", "FightActivity", "PixieAugustinusFightBrain");
            AddSynchServer(20988, "FightActivity", "inFight", "FightActivity", "PixieAugustinusFightBrain");
            AddSynchServer(4418, "FightActivity", "AttackSkill", "FightActivity", "PixieAugustinusFightBrain");
            AddSynchServer(24698, "FightActivity", "AttackSkill", "FightActivity", "DemigodBossFightActivity");
            AddSynchServer(20988, "FightActivity", "inFight", "FightActivity", "DemigodBossFightActivity");
            AddSynchServer(10382, "FightActivity", "AttackSkill", "FightActivity", "DemigodBossFightActivity");
            AddSynchServer(37229, "TrapIndyBrain", "moving", "TrapIndyBrain", "TrapIndyBrain");
            AddSynchServer(0xaaff, "TrapIndyBrain", "collide", "TrapIndyBrain", "TrapIndyBrain");
            AddSynchServer(10809, "TrapIndyBrain", "todoRemoveMeCurrentServerPos", "TrapIndyBrain", "TrapIndyBrain");
            AddSynchServer(30348, "TrapIndyBrain", "unitsInside", "TrapIndyBrain", "TrapIndyBrain");
            AddSynchServer(55310, "NeedsHealingWhenKilled", "timeResurrection", "NeedsHealingWhenKilled", "ResurrectOnSpecificShrine");
            AddSynchServer(24400, "NeedsHealingWhenKilled", "currentlyResurrectingShrine", "NeedsHealingWhenKilled", "ResurrectOnSpecificShrine");
            AddSynchServer(59590, "NeedsHealingWhenKilled", "currentlyDragged", "NeedsHealingWhenKilled", "ResurrectOnSpecificShrine");
            AddSynchServer(44182, "SummonedMonster", "Master", "SummonedMonster", "SummonedMonster");
            AddSynchServer(12598, "Trap", "isEnabled", "Trap", "Trap");
            AddSynchServer(19067, "Trap", "isSomeoneAffected", "Trap", "Trap");
            AddSynchServer(64532, "BringCurrencyBackToRoom", "carriedAmount", "BringCurrencyBackToRoom", "BringCurrencyBackToRoom");
            AddSynchServer(19541, "BringCurrencyBackToRoom", "carryResourceType", "BringCurrencyBackToRoom", "BringCurrencyBackToRoom");
            AddSynchServer(28522, "BringLoot", "carriedLootbag", "BringLoot", "BringLoot");
            AddSynchServer(33496, "CleanRestingPlace", "activelyCleaning", "CleanRestingPlace", "CleanRestingPlace");
            AddSynchServer(17209, "DigBrain", "isDigging", "DigBrain", "DigBrain");
            AddSynchServer(0xfb06, "FillTileBrain", "isActiveFilling", "FillTileBrain", "FillTileBrain");
            AddSynchServer(54190, "FortifyWallBrain", "FortifyingWall", "FortifyWallBrain", "FortifyWallBrain");
            AddSynchServer(6073, "GoldDigBrain", "isDigging", "GoldDigBrain", "GoldDigBrain");
            AddSynchServer(7548, "PraiseTheLord", "praiseTowards", "PraiseTheLord", "PraiseTheLord");
            AddSynchServer(9644, "WorkerBuildGimmick", "buildingGimmick", "WorkerBuildGimmick", "WorkerBuildGimmick");
            AddSynchServer(36942, "WorkerBuildGimmick", "carryingAmount", "WorkerBuildGimmick", "WorkerBuildGimmick");
            AddSynchServer(55026, "BringCurrency", "carrying", "BringCurrency", "BringCurrency");
            AddSynchServer(42570, "BringCurrency", "carryType", "BringCurrency", "BringCurrency");
            AddSynchServer(25818, "WorkerHealMonster", "activeHealing", "WorkerHealMonster", "WorkerHealMonster");
            AddSynchServer(54632, "Buff", "BuffType", "Buff", "Buff");
            AddSynchServer(10791, "Buff", "Caster", "Buff", "Buff");
            AddSynchServer(45527, "BuffManager", "appliedBuffs", "BuffManager", "BuffManager");
            AddSynchServer(35448, "BuffManager", "suppressedBuffs", "BuffManager", "BuffManager");
            AddSynchServer(55123, "BuildCost", "Gold", "BuildCost", "BuildCost");
            AddSynchServer(64637, "BuildCost", "WorkshopPoints", "BuildCost", "BuildCost");
            AddSynchServer(23866, "BuildCost", "Mana", "BuildCost", "BuildCost");
            AddSynchServer(64769, "Constants", "WallGoldAmount", "Constants", "Constants");
            AddSynchServer(41597, "Constants", "WallRichGoldAmount", "Constants", "Constants");
            AddSynchServer(12534, "Constants", "RichGoldAndDiamondDamageFactor", "Constants", "Constants");
            AddSynchServer(59028, "Constants", "FortifiedWallBonusRaw", "Constants", "Constants");
            AddSynchServer(0xd9af, "Constants", "SpeedNormal", "Constants", "Constants");
            AddSynchServer(4263, "DialogManager", "entries", "DialogManager", "DialogManager");
            AddSynchServer(50769, "Door", "state", "Door", "Door");
            AddSynchServer(60927, "Draggable", "dragger", "Draggable", "Draggable");
            AddSynchServer(49479, "EvilHandInteractable", "rightClick", "EvilHandInteractable", "EvilHandInteractable");
            AddSynchServer(18597, "EvilHandPickup", "pickupType", "EvilHandPickup", "EvilHandPickup");
            AddSynchServer(33527, "EvilHandPickup", "waitBecauseEvilHandIsNear", "EvilHandPickup", "EvilHandPickup");
            AddSynchServer(20603, "EvilHandPickup", "carried", "EvilHandPickup", "EvilHandPickup");
            AddSynchServer(61560, "EvilHandPickup", "preventPicking", "EvilHandPickup", "EvilHandPickup");
            AddSynchServer(61013, "FogOfWarUncover", "radius", "FogOfWarUncover", "FogOfWarUncover");
            AddSynchServer(13709, "Gate", "locked", "Gate", "Gate");
            AddSynchServer(54633, "Gate", "alwaysVisualizeOpenWhenUnlocked", "Gate", "Gate");
            AddSynchServer(0x2, "GettingSlapped", "slappedUntil", "GettingSlapped", "GettingSlapped");
            AddSynchServer(50087, "GettingSlapped", "preventSlapping", "GettingSlapped", "GettingSlapped");
            AddSynchServer(0xf7d, "Gimmick", "slot", "Gimmick", "Gimmick");
            AddSynchServer(48145, "Gimmick", "deactivated", "Gimmick", "Gimmick");
            AddSynchServer(31658, "Gimmick", "isHologram", "Gimmick", "Gimmick");
            AddSynchServer(19362, "HordeName", "Name", "HordeName", "HordeName");
            AddSynchServer(28051, "HordeName", "nameSuffix", "HordeName", "HordeName");
            AddSynchServer(55832, "HordeName", "Gender", "HordeName", "HordeName");
            AddSynchServer(42873, "HordeName", "heroicPerk", "HordeName", "HordeName");
            AddSynchServer(46632, "Location", "synchedLocation", "Location", "Location");
            AddSynchServer(5933, "Location", "canNotMove", "Location", "Location");
            AddSynchServer(32862, "ManaCrystal", "remainingMana", "ManaCrystal", "ManaCrystal");
            AddSynchServer(3618, "EvilnessReward", "evilnessPoints", "EvilnessReward", "EvilnessReward");
            // rewardAtServerTime keeps id 53041 for Reward, EvilnessReward, GoldReward and
            // VictoryReward. In EvilnessReward it follows evilnessPoints, so that list reads 3618
            // then 53041.
            AddSynchServer(53041, "Reward", "rewardAtServerTime", "Reward", "EvilnessReward");
            AddSynchServer(6134, "FlagPole", "secondsToCapture", "FlagPole", "FlagPole");
            AddSynchServer(0xff67, "FlagPole", "_state", "FlagPole", "FlagPole");
            AddSynchServer(15815, "FlagPole", "_remainingCaptureTime", "FlagPole", "FlagPole");
            AddSynchServer(30839, "GoldReward", "goldAmount", "GoldReward", "GoldReward");
            AddSynchServer(53041, "Reward", "rewardAtServerTime", "Reward", "GoldReward");
            AddSynchServer(53041, "Reward", "rewardAtServerTime", "Reward", "Reward");
            AddSynchServer(53041, "Reward", "rewardAtServerTime", "Reward", "VictoryReward");
            AddSynchServer(0x257c, "VictoryReward", "victoryPointsKingOfTheHill", "VictoryReward", "VictoryReward");
            AddSynchServer(40342, "VictoryReward", "victoryPointsDomination", "VictoryReward", "VictoryReward");
            AddSynchServer(56440, "ServerNavAgent", "movement", "ServerNavAgent", "ServerNavAgent");
            AddSynchServer(23190, "ServerNavAgent", "serverPosition", "ServerNavAgent", "ServerNavAgent");
            AddSynchServer(10692, "ServerNavAgent", "slapOrKnockbackVelocity", "ServerNavAgent", "ServerNavAgent");
            AddSynchServer(38946, "PerkLevelUpBasicCombat", "LevelSync", "PerkLevelUpBasicCombat", "PerkLevelUpBasicCombat");
            AddSynchServer(21680, "PerkLevelUpBasicCombat", "XpSync", "PerkLevelUpBasicCombat", "PerkLevelUpBasicCombat");
            AddSynchServer(13016, "PerkLevelUpBasicCombat", "XpForNextLevelSync", "PerkLevelUpBasicCombat", "PerkLevelUpBasicCombat");
            AddSynchServer(0x1afa, "PerkLevelUpBasicCombat", "XpForCurrentLevelSync", "PerkLevelUpBasicCombat", "PerkLevelUpBasicCombat");
            AddSynchServer(52906, "PerkLevelUpBasicCombat", "BasicBuffsSync", "PerkLevelUpBasicCombat", "PerkLevelUpBasicCombat");
            AddSynchServer(20775, "PerkLevelUpBasicProduction", "LevelSync", "PerkLevelUpBasicProduction", "PerkLevelUpBasicProduction");
            AddSynchServer(49611, "PerkLevelUpBasicProduction", "XpSync", "PerkLevelUpBasicProduction", "PerkLevelUpBasicProduction");
            AddSynchServer(0xcf73, "PerkLevelUpBasicProduction", "XpForNextLevelSync", "PerkLevelUpBasicProduction", "PerkLevelUpBasicProduction");
            AddSynchServer(29823, "PerkLevelUpBasicProduction", "XpForCurrentLevelSync", "PerkLevelUpBasicProduction", "PerkLevelUpBasicProduction");
            AddSynchServer(61637, "PerkLevelUpBasicProduction", "BasicBuffsSync", "PerkLevelUpBasicProduction", "PerkLevelUpBasicProduction");
            AddSynchServer(6512, "HeroicPerkDescription", "nameSuffix", "HeroicPerkDescription", "HeroicPerkDescription");
            AddSynchServer(7031, "HeroicPerkDescription", "effectDescription", "HeroicPerkDescription", "HeroicPerkDescription");
            AddSynchServer(61096, "FarseerBody", "radius", "FarseerBody", "FarseerBody");
            AddSynchServer(10050, "ArmoryManager", "freeResearch", "ArmoryManager", "ArmoryManager");
            AddSynchServer(23137, "BeerManager", "Beer", "BeerManager", "BeerManager");
            // BeerManager gets CarryMax twice, under 45050 and 39946. The id 39946 is reused for
            // CarryMax in CurrencyManagerBase, SpellManager, TreasureManager and WorkshopManager,
            // and each of the last three also gets a second CarryMax id of its own.
            AddSynchServer(45050, "CurrencyManagerBase", "CarryMax", "CurrencyManagerBase", "BeerManager");
            AddSynchServer(39946, "CurrencyManagerBase", "CarryMax", "CurrencyManagerBase", "BeerManager");
            AddSynchServer(20484, "CarriedTreasure", "current", "CarriedTreasure", "CarriedTreasure");
            AddSynchServer(39946, "CurrencyManagerBase", "CarryMax", "CurrencyManagerBase", "CurrencyManagerBase");
            AddSynchServer(0x7b6e, "CurrencyPile", "current", "CurrencyPile", "CurrencyPile");
            AddSynchServer(5477, "CurrencyPile", "capacity", "CurrencyPile", "CurrencyPile");
            AddSynchServer(23464, "CurrencyPile", "visualVariation", "CurrencyPile", "CurrencyPile");
            AddSynchServer(16547, "DigManager", "markedForDigging", "DigManager", "DigManager");
            AddSynchServer(28503, "EvilnessManager", "evilness", "EvilnessManager", "EvilnessManager");
            AddSynchServer(42544, "FillManager", "marked", "FillManager", "FillManager");
            AddSynchServer(36869, "FillManager", "markedButIllegal", "FillManager", "FillManager");
            AddSynchServer(24003, "ImpersonateManager", "focusPointsMax", "ImpersonateManager", "ImpersonateManager");
            AddSynchServer(47073, "ImpersonateManager", "focusPoints", "ImpersonateManager", "ImpersonateManager");
            AddSynchServer(16276, "MissionGoalManager", "missionGoals", "MissionGoalManager", "MissionGoalManager");
            // PlayerStats registers eleven fields in one block, so its list order equals this call
            // order, from playerName to throneRoomPosition.
            AddSynchServer(18172, "PlayerStats", "playerName", "PlayerStats", "PlayerStats");
            AddSynchServer(39463, "PlayerStats", "alliance", "PlayerStats", "PlayerStats");
            AddSynchServer(10323, "PlayerStats", "currentFaction", "PlayerStats", "PlayerStats");
            AddSynchServer(9075, "PlayerStats", "color", "PlayerStats", "PlayerStats");
            AddSynchServer(8928, "PlayerStats", "playerColorIndex", "PlayerStats", "PlayerStats");
            AddSynchServer(64388, "PlayerStats", "evil", "PlayerStats", "PlayerStats");
            AddSynchServer(26838, "PlayerStats", "flagIndex", "PlayerStats", "PlayerStats");
            AddSynchServer(36061, "PlayerStats", "alive", "PlayerStats", "PlayerStats");
            AddSynchServer(39890, "PlayerStats", "tier", "PlayerStats", "PlayerStats");
            AddSynchServer(33189, "PlayerStats", "victoryPoints", "PlayerStats", "PlayerStats");
            AddSynchServer(42588, "PlayerStats", "throneRoomPosition", "PlayerStats", "PlayerStats");
            AddSynchServer(48067, "RTSSelectionManager", "storedSelectionEntries", "RTSSelectionManager", "RTSSelectionManager");
            AddSynchServer(39946, "CurrencyManagerBase", "CarryMax", "CurrencyManagerBase", "SpellManager");
            AddSynchServer(33072, "SpellManager", "Mana", "SpellManager", "SpellManager");
            AddSynchServer(65090, "SpellManager", "MaxMana", "SpellManager", "SpellManager");
            // SpellManager gets CarryMax under 39946 before its own Mana and MaxMana and under
            // 51378 after them, so the two CarryMax entries bracket its own fields in list order.
            // TreasureManager and WorkshopManager below follow the same shape with 53369 and
            // 0xaf51.
            AddSynchServer(51378, "CurrencyManagerBase", "CarryMax", "CurrencyManagerBase", "SpellManager");
            AddSynchServer(39946, "CurrencyManagerBase", "CarryMax", "CurrencyManagerBase", "TreasureManager");
            AddSynchServer(0xfe90, "TreasureManager", "Gold", "TreasureManager", "TreasureManager");
            AddSynchServer(64234, "TreasureManager", "capacity", "TreasureManager", "TreasureManager");
            AddSynchServer(53369, "CurrencyManagerBase", "CarryMax", "CurrencyManagerBase", "TreasureManager");
            AddSynchServer(40217, "TutorialManager", "tutorialMarkerDynamicTarget", "TutorialManager", "TutorialManager");
            AddSynchServer(0xb1f0, "TutorialManager", "tutorialMarkerFlags", "TutorialManager", "TutorialManager");
            AddSynchServer(39946, "CurrencyManagerBase", "CarryMax", "CurrencyManagerBase", "WorkshopManager");
            AddSynchServer(43333, "WorkshopManager", "TotalToolboxes", "WorkshopManager", "WorkshopManager");
            AddSynchServer(0x1ed1, "WorkshopManager", "ReservedToolboxes", "WorkshopManager", "WorkshopManager");
            AddSynchServer(0xaf51, "CurrencyManagerBase", "CarryMax", "CurrencyManagerBase", "WorkshopManager");
            AddSynchServer(57669, "Region", "name", "Region", "Region");
            AddSynchServer(25365, "BuildGimmickItem", "gimmick", "BuildGimmickItem", "BuildGimmickItem");
            // Each ring-menu item class repeats the RingMenuItem fields with fixed ids: 4149 for
            // Dependencies, then 12526, 63051, 13834 and 0x79c4. Most also add one more
            // Dependencies entry under an id of their own, 6947 here and 7931 for BuildRoomItem,
            // so Dependencies appears twice in their lists.
            AddSynchServer(6947, "RingMenuItem", "Dependencies", "RingMenuItem", "BuildGimmickItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "BuildGimmickItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "BuildGimmickItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "BuildGimmickItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "BuildGimmickItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "BuildGimmickItem");
            AddSynchServer(38061, "BuildRoomItem", "room", "BuildRoomItem", "BuildRoomItem");
            AddSynchServer(7931, "RingMenuItem", "Dependencies", "RingMenuItem", "BuildRoomItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "BuildRoomItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "BuildRoomItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "BuildRoomItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "BuildRoomItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "BuildRoomItem");
            AddSynchServer(58991, "RingMenuItem", "Dependencies", "RingMenuItem", "CancelResearchItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "CancelResearchItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "CancelResearchItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "CancelResearchItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "CancelResearchItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "CancelResearchItem");
            AddSynchServer(53985, "RingMenuItem", "Dependencies", "RingMenuItem", "EvilLaughterRingMenuItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "EvilLaughterRingMenuItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "EvilLaughterRingMenuItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "EvilLaughterRingMenuItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "EvilLaughterRingMenuItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "EvilLaughterRingMenuItem");
            AddSynchServer(25286, "RingMenuItem", "Dependencies", "RingMenuItem", "FillRoomItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "FillRoomItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "FillRoomItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "FillRoomItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "FillRoomItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "FillRoomItem");
            AddSynchServer(3547, "LocaName", "Icon", "LocaName", "LocaName");
            AddSynchServer(32054, "LocaName", "Title", "LocaName", "LocaName");
            AddSynchServer(49242, "LocaName", "Description", "LocaName", "LocaName");
            AddSynchServer(62782, "LocaName", "exists", "LocaName", "LocaName");
            AddSynchServer(48074, "MenuHotkey", "hotkeyId", "MenuHotkey", "MenuHotkey");
            // MonsterTrainingItem lists its own Template and InstructorIndex before the inherited
            // ring-menu fields, so those two come first in its list.
            AddSynchServer(44737, "MonsterTrainingItem", "Template", "MonsterTrainingItem", "MonsterTrainingItem");
            AddSynchServer(21006, "MonsterTrainingItem", "InstructorIndex", "MonsterTrainingItem", "MonsterTrainingItem");
            AddSynchServer(25584, "RingMenuItem", "Dependencies", "RingMenuItem", "MonsterTrainingItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "MonsterTrainingItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "MonsterTrainingItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "MonsterTrainingItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "MonsterTrainingItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "MonsterTrainingItem");
            AddSynchServer(24130, "MonsterTrainingGenericTierItem", "TrainingIndex", "MonsterTrainingGenericTierItem", "MonsterTrainingGenericTierItem");
            AddSynchServer(55743, "RingMenuItem", "Dependencies", "RingMenuItem", "MonsterTrainingGenericTierItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "MonsterTrainingGenericTierItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "MonsterTrainingGenericTierItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "MonsterTrainingGenericTierItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "MonsterTrainingGenericTierItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "MonsterTrainingGenericTierItem");
            // ringMenu keeps id 0x31d for RingMenuProvider and for MonsterTrainingProvider,
            // RingMenuProviderManager and UnitActionProvider. Each of those three also gets a
            // second id for the same field (0x56d8, 25585 and 29010), so their lists hold ringMenu
            // twice.
            AddSynchServer(0x56d8, "RingMenuProvider", "ringMenu", "RingMenuProvider", "MonsterTrainingProvider");
            AddSynchServer(0x31d, "RingMenuProvider", "ringMenu", "RingMenuProvider", "MonsterTrainingProvider");
            AddSynchServer(55647, "ProducedResearchItem", "points", "ProducedResearchItem", "ProducedResearchItem");
            AddSynchServer(53373, "ProducedResearchItem", "current", "ProducedResearchItem", "ProducedResearchItem");
            AddSynchServer(8412, "ProducedResearchItem", "currentResearchStation", "ProducedResearchItem", "ProducedResearchItem");
            // ProducedResearchItem carries Dependencies under three ids: its own 11429, 49097
            // shared with ResearchItem, and the common 4149. It also repeats ResearchItem's
            // isResearched and inResearch with their ResearchItem ids, so its list holds twelve
            // entries when each create succeeds.
            AddSynchServer(11429, "RingMenuItem", "Dependencies", "RingMenuItem", "ProducedResearchItem");
            AddSynchServer(37604, "ResearchItem", "isResearched", "ResearchItem", "ProducedResearchItem");
            AddSynchServer(0x2880, "ResearchItem", "inResearch", "ResearchItem", "ProducedResearchItem");
            AddSynchServer(49097, "RingMenuItem", "Dependencies", "RingMenuItem", "ProducedResearchItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "ProducedResearchItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "ProducedResearchItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "ProducedResearchItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "ProducedResearchItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "ProducedResearchItem");
            AddSynchServer(15164, "ResearchItemBuff", "levels", "ResearchItemBuff", "ResearchItemBuff");
            AddSynchServer(60173, "ResearchItemBuff", "maxLevel", "ResearchItemBuff", "ResearchItemBuff");
            AddSynchServer(51223, "ResearchItemBuff", "level", "ResearchItemBuff", "ResearchItemBuff");
            AddSynchServer(26550, "ResearchStation", "currentlyResearching", "ResearchStation", "ResearchStation");
            AddSynchServer(37604, "ResearchItem", "isResearched", "ResearchItem", "ResearchItem");
            AddSynchServer(0x2880, "ResearchItem", "inResearch", "ResearchItem", "ResearchItem");
            AddSynchServer(49097, "RingMenuItem", "Dependencies", "RingMenuItem", "ResearchItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "ResearchItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "ResearchItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "ResearchItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "ResearchItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "ResearchItem");
            // RingMenuItem itself has only the five common ids, with Dependencies once. The other
            // item classes add their extra Dependencies ids on top of this set.
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "RingMenuItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "RingMenuItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "RingMenuItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "RingMenuItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "RingMenuItem");
            AddSynchServer(38544, "RingMenuManager", "items", "RingMenuManager", "RingMenuManager");
            AddSynchServer(61421, "RingMenuManager", "blacklist", "RingMenuManager", "RingMenuManager");
            AddSynchServer(51394, "RingMenuManager", "alreadyResearched", "RingMenuManager", "RingMenuManager");
            AddSynchServer(0x31d, "RingMenuProvider", "ringMenu", "RingMenuProvider", "RingMenuProvider");
            AddSynchServer(0x31d, "RingMenuProvider", "ringMenu", "RingMenuProvider", "RingMenuProviderManager");
            AddSynchServer(25585, "RingMenuProvider", "ringMenu", "RingMenuProvider", "RingMenuProviderManager");
            // For RtsOrderItem, RtsSkillItem, SpawnItem, SubMenuItem and TierUpgradeItem, the
            // common ring-menu ids come first and the class-specific entries after them. The
            // earlier item classes put their extra Dependencies id first, so Dependencies sits at
            // different list positions depending on the item type.
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "RtsOrderItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "RtsOrderItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "RtsOrderItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "RtsOrderItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "RtsOrderItem");
            AddSynchServer(42992, "RtsOrderItem", "order", "RtsOrderItem", "RtsOrderItem");
            AddSynchServer(16967, "RingMenuItem", "Dependencies", "RingMenuItem", "RtsOrderItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "RtsSkillItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "RtsSkillItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "RtsSkillItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "RtsSkillItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "RtsSkillItem");
            AddSynchServer(0x20d0, "RtsSkillItem", "SkillTemplate", "RtsSkillItem", "RtsSkillItem");
            AddSynchServer(56680, "RtsSkillItem", "effectsLoca", "RtsSkillItem", "RtsSkillItem");
            AddSynchServer(23283, "RtsSkillItem", "useCustomCursor", "RtsSkillItem", "RtsSkillItem");
            AddSynchServer(31394, "RtsSkillItem", "customCursor", "RtsSkillItem", "RtsSkillItem");
            AddSynchServer(1444, "RingMenuItem", "Dependencies", "RingMenuItem", "RtsSkillItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "SpawnItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "SpawnItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "SpawnItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "SpawnItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "SpawnItem");
            AddSynchServer(54580, "SpawnItem", "monsterType", "SpawnItem", "SpawnItem");
            AddSynchServer(54825, "RingMenuItem", "Dependencies", "RingMenuItem", "SpawnItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "SubMenuItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "SubMenuItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "SubMenuItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "SubMenuItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "SubMenuItem");
            AddSynchServer(43621, "RingMenuItem", "Dependencies", "RingMenuItem", "SubMenuItem");
            AddSynchServer(4149, "RingMenuItem", "Dependencies", "RingMenuItem", "TierUpgradeItem");
            AddSynchServer(12526, "RingMenuItem", "tier", "RingMenuItem", "TierUpgradeItem");
            AddSynchServer(63051, "RingMenuItem", "menuItemAvailable", "RingMenuItem", "TierUpgradeItem");
            AddSynchServer(13834, "RingMenuItem", "category", "RingMenuItem", "TierUpgradeItem");
            AddSynchServer(0x79c4, "RingMenuItem", "overlay", "RingMenuItem", "TierUpgradeItem");
            AddSynchServer(55278, "TierUpgradeItem", "upgradeTierString", "TierUpgradeItem", "TierUpgradeItem");
            AddSynchServer(45016, "TierUpgradeItem", "upgradeToTier", "TierUpgradeItem", "TierUpgradeItem");
            AddSynchServer(64938, "RingMenuItem", "Dependencies", "RingMenuItem", "TierUpgradeItem");
            AddSynchServer(0x31d, "RingMenuProvider", "ringMenu", "RingMenuProvider", "UnitActionProvider");
            AddSynchServer(29010, "RingMenuProvider", "ringMenu", "RingMenuProvider", "UnitActionProvider");
            // ArmoryWorkstation gets the eight Workstation fields with the ids Workstation uses
            // for itself further down. Three extra ids for HasReadyToFetchCurrency, UiPriority and
            // maxWorkingUnits come first (13858, 26141, 7069), giving eleven entries.
            // CrystalMiningWorkstation below repeats this with 40662, 59625 and 30801.
            AddSynchServer(13858, "Workstation", "HasReadyToFetchCurrency", "Workstation", "ArmoryWorkstation");
            AddSynchServer(26141, "Workstation", "UiPriority", "Workstation", "ArmoryWorkstation");
            AddSynchServer(7069, "Workstation", "maxWorkingUnits", "Workstation", "ArmoryWorkstation");
            AddSynchServer(0x39c, "Workstation", "HasReadyToFetchCurrency", "Workstation", "ArmoryWorkstation");
            AddSynchServer(947, "Workstation", "playAnimationIds", "Workstation", "ArmoryWorkstation");
            AddSynchServer(0x3a63, "Workstation", "UiPriority", "Workstation", "ArmoryWorkstation");
            AddSynchServer(60448, "Workstation", "workspaceWorkingFlags", "Workstation", "ArmoryWorkstation");
            AddSynchServer(38726, "Workstation", "lastOutputCreated", "Workstation", "ArmoryWorkstation");
            AddSynchServer(791, "Workstation", "maxWorkingUnits", "Workstation", "ArmoryWorkstation");
            AddSynchServer(24073, "Workstation", "workingUnits", "Workstation", "ArmoryWorkstation");
            AddSynchServer(36224, "Workstation", "producedCurrency", "Workstation", "ArmoryWorkstation");
            AddSynchServer(40453, "Brewery", "barrelCount", "Brewery", "Brewery");
            AddSynchServer(28560, "EvilShrine", "currentlyResurrecting", "EvilShrine", "EvilShrine");
            AddSynchServer(2860, "EvilShrine", "timeResurrectionFinishes", "EvilShrine", "EvilShrine");
            AddSynchServer(22376, "EvilShrine", "totalResurrectionDuration", "EvilShrine", "EvilShrine");
            AddSynchServer(7314, "RestingPlace", "showVisualization", "RestingPlace", "RestingPlace");
            AddSynchServer(4494, "RestingPlace", "ready", "RestingPlace", "RestingPlace");
            AddSynchServer(21860, "GuardRoom", "guardingMonsters", "GuardRoom", "GuardRoom");
            AddSynchServer(19217, "HospitalBed", "healingWorker", "HospitalBed", "HospitalBed");
            AddSynchServer(12398, "Library", "storedAmount", "Library", "Library");
            AddSynchServer(40662, "Workstation", "HasReadyToFetchCurrency", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(59625, "Workstation", "UiPriority", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(30801, "Workstation", "maxWorkingUnits", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(0x39c, "Workstation", "HasReadyToFetchCurrency", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(947, "Workstation", "playAnimationIds", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(0x3a63, "Workstation", "UiPriority", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(60448, "Workstation", "workspaceWorkingFlags", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(38726, "Workstation", "lastOutputCreated", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(791, "Workstation", "maxWorkingUnits", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(24073, "Workstation", "workingUnits", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(36224, "Workstation", "producedCurrency", "Workstation", "CrystalMiningWorkstation");
            AddSynchServer(8651, "Room", "EfficiencyFactor", "Room", "Room");
            AddSynchServer(63819, "Room", "GoldCostPerTile", "Room", "Room");
            AddSynchServer(53551, "RoomCollection", "Capacity", "RoomCollection", "RoomCollection");
            AddSynchServer(24949, "RoomCollection", "HasWorkstations", "RoomCollection", "RoomCollection");
            AddSynchServer(50629, "RoomCollection", "Workstations", "RoomCollection", "RoomCollection");
            AddSynchServer(0x43d3, "RoomCollection", "selectedWorkstation", "RoomCollection", "RoomCollection");
            AddSynchServer(55404, "ThroneRoom", "dungeonHeartLocation", "ThroneRoom", "ThroneRoom");
            AddSynchServer(0x423b, "ThroneRoom", "TheLord", "ThroneRoom", "ThroneRoom");
            AddSynchServer(19481, "ThroneRoom", "hideTheLord", "ThroneRoom", "ThroneRoom");
            AddSynchServer(48845, "ThroneRoom", "tier", "ThroneRoom", "ThroneRoom");
            // Tier-specific fields are registered as separate members with separate ids. The
            // tables treat each id as an independent key, so neighbouring values here have no link
            // to each other in any lookup.
            AddSynchServer(3802, "ThroneRoom", "evilnessTier2", "ThroneRoom", "ThroneRoom");
            AddSynchServer(3803, "ThroneRoom", "evilnessTier3", "ThroneRoom", "ThroneRoom");
            AddSynchServer(41919, "ThroneRoom", "upgradeTier2", "ThroneRoom", "ThroneRoom");
            AddSynchServer(41920, "ThroneRoom", "upgradeTier3", "ThroneRoom", "ThroneRoom");
            AddSynchServer(60017, "ThroneRoom", "spawnCreaturesGoldCost", "ThroneRoom", "ThroneRoom");
            AddSynchServer(0x24d8, "ThroneRoom", "spawnCreaturesManaCost", "ThroneRoom", "ThroneRoom");
            AddSynchServer(60124, "ThroneRoom", "praiseCenter", "ThroneRoom", "ThroneRoom");
            AddSynchServer(25798, "ThroneRoomSpawner", "respawnTimer", "ThroneRoomSpawner", "ThroneRoomSpawner");
            AddSynchServer(13497, "ThroneRoomSpawner", "nextRespawnTime", "ThroneRoomSpawner", "ThroneRoomSpawner");
            AddSynchServer(6792, "ThroneRoomSpawner", "monsterTypes", "ThroneRoomSpawner", "ThroneRoomSpawner");
            AddSynchServer(63934, "ThroneRoomSpawner", "MonsterPrefabs", "ThroneRoomSpawner", "ThroneRoomSpawner");
            // 9545 is also the RPC id of EvilHandPickup.RetrieveEvilInterest. RPC ids and field
            // ids live in different tables, so the same number can name both without either lookup
            // being affected.
            AddSynchServer(9545, "ThroneRoomSpawner", "globalRespawnTimer", "ThroneRoomSpawner", "ThroneRoomSpawner");
            AddSynchServer(0x156, "ThroneRoomSpawner", "globalNextRespawnTime", "ThroneRoomSpawner", "ThroneRoomSpawner");
            AddSynchServer(0xac21, "ThroneRoomSpawner", "currentlyGlobalSpawningType", "ThroneRoomSpawner", "ThroneRoomSpawner");
            AddSynchServer(60754, "ThroneRoomSpawner", "roomNeededToSpawnErrors", "ThroneRoomSpawner", "ThroneRoomSpawner");
            AddSynchServer(13063, "ThroneRoomSpawner", "roomNeededToSpawn", "ThroneRoomSpawner", "ThroneRoomSpawner");
            AddSynchServer(0x5fb8, "ThroneRoomSpawner", "useGlobalTimerBeforeSpawn", "ThroneRoomSpawner", "ThroneRoomSpawner");
            AddSynchServer(40409, "ThroneRoomSpawner", "toBeSpawnedLater", "ThroneRoomSpawner", "ThroneRoomSpawner");
            AddSynchServer(63182, "Treasury", "currentGold", "Treasury", "Treasury");
            AddSynchServer(0x1a85, "Treasury", "goldCapacity", "Treasury", "Treasury");
            AddSynchServer(58386, "Workshop", "current", "Workshop", "Workshop");
            // Workstation's own list uses the same eight ids, in the same order, as
            // ArmoryWorkstation and CrystalMiningWorkstation above, without the three extra ids
            // those two classes get.
            AddSynchServer(0x39c, "Workstation", "HasReadyToFetchCurrency", "Workstation", "Workstation");
            AddSynchServer(947, "Workstation", "playAnimationIds", "Workstation", "Workstation");
            AddSynchServer(0x3a63, "Workstation", "UiPriority", "Workstation", "Workstation");
            AddSynchServer(60448, "Workstation", "workspaceWorkingFlags", "Workstation", "Workstation");
            AddSynchServer(38726, "Workstation", "lastOutputCreated", "Workstation", "Workstation");
            AddSynchServer(791, "Workstation", "maxWorkingUnits", "Workstation", "Workstation");
            AddSynchServer(24073, "Workstation", "workingUnits", "Workstation", "Workstation");
            AddSynchServer(36224, "Workstation", "producedCurrency", "Workstation", "Workstation");
            AddSynchServer(57745, "ServerEvilHand", "Position", "ServerEvilHand", "ServerEvilHand");
            AddSynchServer(54159, "ServerEvilHand", "Height", "ServerEvilHand", "ServerEvilHand");
            // TileArea's three fields share one list in this call order. The field names are
            // passed as they stand to CreateSynchInfoServer, which pairs each name with its class.
            AddSynchServer(13030, "TileArea", "SamplePosition", "TileArea", "TileArea");
            AddSynchServer(47548, "TileArea", "Count", "TileArea", "TileArea");
            AddSynchServer(27698, "TileArea", "tiles", "TileArea", "TileArea");
            AddSynchServer(16362, "TileManager", "tileFieldFlags", "TileManager", "TileManager");
            AddSynchServer(52848, "TileManager", "wallUpgrades", "TileManager", "TileManager");
            AddSynchServer(5804, "UnitSpawnerImmediatelyInRandomCircle", "spawnArea", "UnitSpawnerImmediatelyInRandomCircle", "UnitSpawnerImmediatelyInRandomCircle");
            AddSynchServer(28431, "UnitSpawnerImmediatelyInRandomCircle", "offset", "UnitSpawnerImmediatelyInRandomCircle", "UnitSpawnerImmediatelyInRandomCircle");
            // UnitType has a single entry, EffectiveTypes. Even a one-field class gets its own
            // list object through the get-or-create step in AddSynchServer.
            AddSynchServer(38947, "UnitType", "EffectiveTypes", "UnitType", "UnitType");
            AddSynchServer(17846, "Loot", "lootResourceType", "Loot", "Loot");
            // Last registration. Once InitServer returns, nothing in this class changes the tables
            // again, but the lists handed out by GetSynchInfoListForComponent can still be changed
            // by their callers.
            AddSynchServer(22579, "Loot", "current", "Loot", "Loot");
        }
    }
}
