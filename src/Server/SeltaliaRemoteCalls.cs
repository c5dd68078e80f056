/*
 * Builds and sends the server's outgoing remote calls. Each public static method asks
 * NetworkServer.Instance for a writer that already holds an RPC header with a numeric id, appends
 * its arguments in parameter order through Factory<T>.Instance.SerializeComplete, and hands the
 * writer back to NetworkServer for delivery. Three shapes recur. Broadcast methods send to every
 * client. Entity methods accept an Entity or an IComponent, reduce it to an int id and write that
 * id before the other arguments. Player methods accept an OwnerEn, look up the connected Player
 * and send to that one client. The only state they share is the NetworkServer singleton.
 */
using System.Collections.Generic;
using System.IO;
using Seltalia.Internal.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Sends loading, booting and shutdown notices to every client, plus two rejection notices
    /// (server full, already started) that go only to the player concerned.
    /// </summary>
    [RemoteStubFor("LoadingManager")]
    public class RLoadingManager
    {
        // sending RPCs
        public static void OldMultiplayerLoadLevelDirect(string sceneName)
        {
            // These calls are not tied to an entity, so 0 goes into the log's entity slot. The
            // entity-targeted senders further down pass their real entity id there instead.
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OldMultiplayerLoadLevelDirect({0})", sceneName);
            // The header id is what sets this message apart. Each sender in this file passes its
            // own number, so a method copied without changing it would produce messages with the
            // same id.
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(181);
            // Arguments go onto the writer directly after the header. The third argument to
            // SerializeComplete is null in every call here.
            Factory<string>.Instance.SerializeComplete(sceneName, writer, null);
            // The single writer goes to every connected client. The player-targeted senders use
            // SendToClient instead.
            NetworkServer.Instance.SendToAllClients(writer);
        }
        /// <summary>
        /// Writes two values after the header, the scene name first and the state second. Swapping
        /// the two Factory calls changes the byte layout that a reader of this message sees.
        /// </summary>
        public static void OnServerBootingStarted(string sceneName, ServerState serverState)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OnServerBootingStarted({0}, {1})", sceneName, serverState);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(178);
            Factory<string>.Instance.SerializeComplete(sceneName, writer, null);
            Factory<ServerState>.Instance.SerializeComplete(serverState, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        /// <summary>
        /// This sender and the finished, error, game-started and shutdown senders that follow each
        /// carry one ServerState. They differ only in header id and log text.
        /// </summary>
        public static void OnServerBootingProgress(ServerState serverState)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OnServerBootingProgress({0})", serverState);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(209);
            Factory<ServerState>.Instance.SerializeComplete(serverState, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void OnServerBootingFinished(ServerState serverState)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OnServerBootingFinished({0})", serverState);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(179);
            Factory<ServerState>.Instance.SerializeComplete(serverState, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void OnServerBootingError(ServerState serverState)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OnServerBootingError({0})", serverState);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(180);
            Factory<ServerState>.Instance.SerializeComplete(serverState, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void OnGameServerStarted(ServerState serverState)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OnGameServerStarted({0})", serverState);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(194);
            Factory<ServerState>.Instance.SerializeComplete(serverState, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void OnServerShutdownStarted(ServerState serverState)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OnServerShutdownStarted({0})", serverState);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(192);
            Factory<ServerState>.Instance.SerializeComplete(serverState, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void OnServerShutdownFinished(ServerState serverState)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OnServerShutdownFinished({0})", serverState);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(193);
            Factory<ServerState>.Instance.SerializeComplete(serverState, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        /// <summary>
        /// The message is broadcast to all clients, so the disconnected player's OwnerEn and name
        /// travel as payload rather than being used to pick a recipient. The owner is written
        /// before the name.
        /// </summary>
        public static void OnPlayerDisconnected(OwnerEn owner, string playerName)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OnPlayerDisconnected({0}, {1})", owner, playerName);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(200);
            Factory<OwnerEn>.Instance.SerializeComplete(owner, writer, null);
            Factory<string>.Instance.SerializeComplete(playerName, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        /// <summary>
        /// Resolves an OwnerEn to its connected Player and forwards to the Player overload. When
        /// GetPlayer returns null, the method returns without building, logging or sending
        /// anything.
        /// </summary>
        public static void OnServerIsFull(OwnerEn player)
        {
            // The assert runs before the lookup, so a non-human OwnerEn is reported before any
            // player lookup is attempted.
            LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: LoadingManager.OnServerIsFull");
            var targetPlayer = NetworkServer.Instance.GetPlayer(player);
            if (targetPlayer == null)
            {
                // Nothing has been written at this point, so returning here leaves no partly built
                // message behind.
                return;
            }
            OnServerIsFull(targetPlayer);
        }
        /// <summary>
        /// Callers that already hold a Player use this overload and skip both the assert and the
        /// lookup. The message is the header alone and has no payload.
        /// </summary>
        public static void OnServerIsFull(Player player)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OnServerIsFull()");
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(201);
            // Only this player's connection receives the message.
            NetworkServer.Instance.SendToClient(player, writer);
        }
        /// <summary>
        /// Same resolve-then-forward pattern as OnServerIsFull: assert human, look up the Player,
        /// and return quietly when none is found.
        /// </summary>
        public static void OnServerAlreadyStarted(OwnerEn player)
        {
            LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: LoadingManager.OnServerAlreadyStarted");
            var targetPlayer = NetworkServer.Instance.GetPlayer(player);
            if (targetPlayer == null)
            {
                return;
            }
            OnServerAlreadyStarted(targetPlayer);
        }
        /// <summary>
        /// Like OnServerIsFull(Player), this sends only a header to one client and differs only in
        /// its id.
        /// </summary>
        public static void OnServerAlreadyStarted(Player player)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoadingManager.OnServerAlreadyStarted()");
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(202);
            NetworkServer.Instance.SendToClient(player, writer);
        }
    }

    /// <summary>
    /// Forwards one log record to all clients.
    /// </summary>
    [RemoteStubFor("LoggingRpcTargets")]
    public class RLoggingRpcTargets
    {
        // sending RPCs
        public static void Log(LogLevelEn logLevel, int entityId, string contextString, string Message)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send LoggingRpcTargets.Log({0}, {1}, {2}, {3})", logLevel, entityId, contextString, Message);
            // The four values follow the header as level, entity id, context string and message,
            // in that order.
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(144);
            Factory<LogLevelEn>.Instance.SerializeComplete(logLevel, writer, null);
            // This entityId is plain payload. The log call above still passes 0 as its entity
            // slot, so the record's id never reaches the debug log's entity field.
            Factory<int>.Instance.SerializeComplete(entityId, writer, null);
            Factory<string>.Instance.SerializeComplete(contextString, writer, null);
            Factory<string>.Instance.SerializeComplete(Message, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Sends look-at commands for an entity, addressed either at a target component or along a
    /// heading.
    /// </summary>
    [RemoteStubFor("LookAtTarget")]
    public class RLookAtTarget
    {
        // sending RPCs
        public static void LookAt(Entity entity, IComponent target)
        {
            // Each public overload only reduces its first argument to an int id. All serialization
            // happens in the private overload, so the message layout is defined in one place.
            LookAt(entity.Id, target);
        }

        /// <summary>
        /// Accepts a component and uses the id of the entity it belongs to. A component and its
        /// entity therefore produce the same message.
        /// </summary>
        public static void LookAt(IComponent comp, IComponent target)
        {
            LookAt(comp.Entity.Id, target);
        }

        /// <summary>
        /// Kept private so that callers can only pass an id taken from a real Entity or IComponent,
        /// never an arbitrary int.
        /// </summary>
        private static void LookAt(int entityID, IComponent target)
        {
            // Unlike the broadcast senders, this passes the entity id to the debug log, so the
            // entry can be tied to that entity.
            LoggingBase<IComponent>.RpcDebug(entityID, "Send LookAtTarget.LookAt({0})", target);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(5149);
            // The addressed entity's id comes first, ahead of the call's own arguments. The same
            // order holds in every entity-targeted sender in this file.
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            // The target travels as an IComponent through its own factory. It is not reduced to an
            // id here.
            Factory<IComponent>.Instance.SerializeComplete(target, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        /// <summary>
        /// Same shape as LookAt, but the payload is a Heading instead of a target component.
        /// </summary>
        public static void LookAtDirection(Entity entity, Heading direction)
        {
            LookAtDirection(entity.Id, direction);
        }

        public static void LookAtDirection(IComponent comp, Heading direction)
        {
            LookAtDirection(comp.Entity.Id, direction);
        }

        private static void LookAtDirection(int entityID, Heading direction)
        {
            LoggingBase<IComponent>.RpcDebug(entityID, "Send LookAtTarget.LookAtDirection({0})", direction);
            // LookAtDirection has its own header id, separate from LookAt, so the two calls stay
            // distinct on the wire even though both begin with the entity id.
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(5090);
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            Factory<Heading>.Instance.SerializeComplete(direction, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Has no members, so nothing can be sent through this class.
    /// </summary>
    [RemoteStubFor("LootClient")]
    public class RLootClient
    {
    }

    /// <summary>
    /// Sends a visual-state update for an entity as two flags.
    /// </summary>
    [RemoteStubFor("ManaCrystalClient")]
    public class RManaCrystalClient
    {
        // sending RPCs
        public static void UpdateVisualRepresentation(Entity entity, bool isGimmickBuild, bool isSmallExtractor)
        {
            UpdateVisualRepresentation(entity.Id, isGimmickBuild, isSmallExtractor);
        }

        public static void UpdateVisualRepresentation(IComponent comp, bool isGimmickBuild, bool isSmallExtractor)
        {
            UpdateVisualRepresentation(comp.Entity.Id, isGimmickBuild, isSmallExtractor);
        }

        private static void UpdateVisualRepresentation(int entityID, bool isGimmickBuild, bool isSmallExtractor)
        {
            // The two bools are logged and written in declared order: isGimmickBuild, then
            // isSmallExtractor. Reordering either list would make the log disagree with the
            // payload.
            LoggingBase<IComponent>.RpcDebug(entityID, "Send ManaCrystalClient.UpdateVisualRepresentation({0}, {1})", isGimmickBuild, isSmallExtractor);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(5546);
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            Factory<bool>.Instance.SerializeComplete(isGimmickBuild, writer, null);
            Factory<bool>.Instance.SerializeComplete(isSmallExtractor, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Sends material changes for an entity: a float scale or the name of a material config to
    /// activate.
    /// </summary>
    [RemoteStubFor("MaterialVariations")]
    public class RMaterialVariations
    {
        // sending RPCs
        public static void Scale(Entity entity, float scale)
        {
            Scale(entity.Id, scale);
        }

        public static void Scale(IComponent comp, float scale)
        {
            Scale(comp.Entity.Id, scale);
        }

        private static void Scale(int entityID, float scale)
        {
            // For Scale with entity 12 and scale 1.5, the message is the header, the int 12 and
            // then the float 1.5.
            LoggingBase<IComponent>.RpcDebug(entityID, "Send MaterialVariations.Scale({0})", scale);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(5603);
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            Factory<float>.Instance.SerializeComplete(scale, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void SetActiveMaterialConfig(Entity entity, string configName)
        {
            SetActiveMaterialConfig(entity.Id, configName);
        }

        public static void SetActiveMaterialConfig(IComponent comp, string configName)
        {
            SetActiveMaterialConfig(comp.Entity.Id, configName);
        }

        private static void SetActiveMaterialConfig(int entityID, string configName)
        {
            LoggingBase<IComponent>.RpcDebug(entityID, "Send MaterialVariations.SetActiveMaterialConfig({0})", configName);
            // A different header id from Scale, followed by the entity id and the config name as a
            // string.
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(6090);
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            Factory<string>.Instance.SerializeComplete(configName, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Sends a minimap ping to a single player rather than to all clients.
    /// </summary>
    [RemoteStubFor("MiniMapPing")]
    public class RMiniMapPing
    {
        // sending RPCs
        public static void PingAt(OwnerEn player, Pos pos, PingType pingType, float lifeTime)
        {
            // A non-human OwnerEn trips this assert. An owner without a connected Player then ends
            // the call silently at the null check below.
            LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: MiniMapPing.PingAt");
            var targetPlayer = NetworkServer.Instance.GetPlayer(player);
            if (targetPlayer == null)
            {
                return;
            }
            PingAt(targetPlayer, pos, pingType, lifeTime);
        }
        /// <summary>
        /// The ping carries no entity id, so the log entry uses 0. Position, ping type and lifetime
        /// are written in that order.
        /// </summary>
        public static void PingAt(Player player, Pos pos, PingType pingType, float lifeTime)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send MiniMapPing.PingAt({0}, {1}, {2})", pos, pingType, lifeTime);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(6844);
            Factory<Pos>.Instance.SerializeComplete(pos, writer, null);
            Factory<PingType>.Instance.SerializeComplete(pingType, writer, null);
            Factory<float>.Instance.SerializeComplete(lifeTime, writer, null);
            // Only the resolved player receives the ping. Other clients get nothing from this
            // call.
            NetworkServer.Instance.SendToClient(player, writer);
        }
    }

    /// <summary>
    /// Sends mission goal updates and ping add/remove commands for an entity.
    /// </summary>
    [RemoteStubFor("MissionGoalManagerClient")]
    public class RMissionGoalManagerClient
    {
        // sending RPCs
        public static void UpdateMissionGoal(Entity entity, MissionGoal goal)
        {
            UpdateMissionGoal(entity.Id, goal);
        }
        public static void UpdateMissionGoal(IComponent comp, MissionGoal goal)
        {
            UpdateMissionGoal(comp.Entity.Id, goal);
        }
        /// <summary>
        /// The addressed entity's id is written first, then the whole MissionGoal through its
        /// factory.
        /// </summary>
        private static void UpdateMissionGoal(int entityID, MissionGoal goal)
        {
            LoggingBase<IComponent>.RpcDebug(entityID, "Send MissionGoalManagerClient.UpdateMissionGoal({0})", goal);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(6369);
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            Factory<MissionGoal>.Instance.SerializeComplete(goal, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }

        /// <summary>
        /// Two entities are involved here. The first argument picks which entity the message is
        /// addressed to, while go is the entity being pinged.
        /// </summary>
        public static void AddPing(Entity entity, Entity go, PingType pingType, bool silent)
        {
            AddPing(entity.Id, go, pingType, silent);
        }
        public static void AddPing(IComponent comp, Entity go, PingType pingType, bool silent)
        {
            AddPing(comp.Entity.Id, go, pingType, silent);
        }
        private static void AddPing(int entityID, Entity go, PingType pingType, bool silent)
        {
            LoggingBase<IComponent>.RpcDebug(entityID, "Send MissionGoalManagerClient.AddPing({0}, {1}, {2})", go, pingType, silent);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(4638);
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            // The addressed entity goes out as a bare int, whereas go is written through
            // Factory<Entity>. The two are serialized differently even though both are entities.
            Factory<Entity>.Instance.SerializeComplete(go, writer, null);
            Factory<PingType>.Instance.SerializeComplete(pingType, writer, null);
            // The silent flag is the last field. It is the only field AddPing has that RemovePing
            // lacks.
            Factory<bool>.Instance.SerializeComplete(silent, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }

        public static void RemovePing(Entity entity, Entity go, PingType pingType)
        {
            RemovePing(entity.Id, go, pingType);
        }
        public static void RemovePing(IComponent comp, Entity go, PingType pingType)
        {
            RemovePing(comp.Entity.Id, go, pingType);
        }
        /// <summary>
        /// Mirrors AddPing without the silent flag: the entity id, then go, then the ping type.
        /// </summary>
        private static void RemovePing(int entityID, Entity go, PingType pingType)
        {
            LoggingBase<IComponent>.RpcDebug(entityID, "Send MissionGoalManagerClient.RemovePing({0}, {1})", go, pingType);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(5067);
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            Factory<Entity>.Instance.SerializeComplete(go, writer, null);
            Factory<PingType>.Instance.SerializeComplete(pingType, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Sends a single command to an entity with no arguments beyond its id.
    /// </summary>
    [RemoteStubFor("MonsterSage_GameController")]
    public class RMonsterSage_GameController
    {
        // sending RPCs
        public static void HackBlendIntoSpawn(Entity entity)
        {
            HackBlendIntoSpawn(entity.Id);
        }

        public static void HackBlendIntoSpawn(IComponent comp)
        {
            HackBlendIntoSpawn(comp.Entity.Id);
        }

        private static void HackBlendIntoSpawn(int entityID)
        {
            LoggingBase<IComponent>.RpcDebug(entityID, "Send MonsterSage_GameController.HackBlendIntoSpawn()");
            // The message is the header plus the entity id and nothing else.
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(6770);
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Sends session, scene, settings, player-slot, save and pause notices. Most are broadcast.
    /// OnKicked and PlayerColorUsed go to one player.
    /// </summary>
    [RemoteStubFor("NetworkClient")]
    public class RNetworkClient
    {
        // sending RPCs
        public static void ApplyClientData(SavedClientData clientData)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.ApplyClientData({0})", clientData);
            // The whole SavedClientData goes through its factory in one call, and every client
            // receives the same data.
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(7054);
            Factory<SavedClientData>.Instance.SerializeComplete(clientData, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void SetSessionId(int id)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.SetSessionId({0})", id);
            // Broadcast, so every connected client receives the same id value in this message.
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(166);
            Factory<int>.Instance.SerializeComplete(id, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void OnSceneChanged(SceneInfo sceneInfo, GameMode gameMode)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.OnSceneChanged({0}, {1})", sceneInfo, gameMode);
            // The scene info is written before the game mode.
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(163);
            Factory<SceneInfo>.Instance.SerializeComplete(sceneInfo, writer, null);
            Factory<GameMode>.Instance.SerializeComplete(gameMode, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void OnGameSettingsChanged(GameSettings settings)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.OnGameSettingsChanged({0})", settings);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(164);
            Factory<GameSettings>.Instance.SerializeComplete(settings, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void OnPlayerSlotsChanged(Seltalia.Shared.NetworkShared.PlayerInfo[] playerSlots)
        {
            // The array is passed to the log as a single format argument. What appears in the log
            // depends on how RpcDebug formats an array.
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.OnPlayerSlotsChanged({0})", playerSlots);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(165);
            // The factory is keyed by the fully qualified array type, so the whole array,
            // including its length, is the concern of that factory.
            Factory<Seltalia.Shared.NetworkShared.PlayerInfo[]>.Instance.SerializeComplete(playerSlots, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        /// <summary>
        /// Same resolve-then-forward pattern as the other OwnerEn overloads: assert human, look up
        /// the Player, and do nothing if none is found.
        /// </summary>
        public static void OnKicked(OwnerEn player)
        {
            LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: NetworkClient.OnKicked");
            var targetPlayer = NetworkServer.Instance.GetPlayer(player);
            if (targetPlayer == null)
            {
                return;
            }
            OnKicked(targetPlayer);
        }
        /// <summary>
        /// Header only, sent to the kicked player alone. Other clients are not told by this call.
        /// </summary>
        public static void OnKicked(Player player)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.OnKicked()");
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(167);
            NetworkServer.Instance.SendToClient(player, writer);
        }
        /// <summary>
        /// Resolves the OwnerEn and forwards to the Player overload below, returning quietly when
        /// no Player exists.
        /// </summary>
        public static void PlayerColorUsed(OwnerEn player)
        {
            LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: NetworkClient.PlayerColorUsed");
            var targetPlayer = NetworkServer.Instance.GetPlayer(player);
            if (targetPlayer == null)
            {
                return;
            }
            PlayerColorUsed(targetPlayer);
        }
        /// <summary>
        /// Sends a header with no payload to one player.
        /// </summary>
        public static void PlayerColorUsed(Player player)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.PlayerColorUsed()");
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(177);
            NetworkServer.Instance.SendToClient(player, writer);
        }
        public static void OnAvailableScenesChanged(List<SceneInfo> availableScenes)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.OnAvailableScenesChanged({0})", availableScenes);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(162);
            // The list is serialized as one value through Factory<List<SceneInfo>>. Its element
            // order is kept as given by the caller.
            Factory<List<SceneInfo>>.Instance.SerializeComplete(availableScenes, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void OnServerSpeedChanged(float speed)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.OnServerSpeedChanged({0})", speed);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(195);
            // The speed goes out as the only payload field.
            Factory<float>.Instance.SerializeComplete(speed, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        /// <summary>
        /// Carries no payload. Clients learn the save outcome only from OnSavingFinished and its
        /// success flag.
        /// </summary>
        public static void OnSavingStarted()
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.OnSavingStarted()");
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(196);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void OnSavingFinished(bool success)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.OnSavingFinished({0})", success);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(197);
            Factory<bool>.Instance.SerializeComplete(success, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        /// <summary>
        /// Three strings are written as header, message and then stacktrace, and sent to every
        /// client.
        /// </summary>
        public static void OnSystemPausedOnLogging(string messageHeader, string message, string stacktrace)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NetworkClient.OnSystemPausedOnLogging({0}, {1}, {2})", messageHeader, message, stacktrace);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(208);
            Factory<string>.Instance.SerializeComplete(messageHeader, writer, null);
            Factory<string>.Instance.SerializeComplete(message, writer, null);
            Factory<string>.Instance.SerializeComplete(stacktrace, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Broadcasts entity creation and destruction, per-entity data and frame boundaries to all
    /// clients.
    /// </summary>
    [RemoteStubFor("NOMClient")]
    public class RNOMClient
    {
        // sending RPCs
        public static void ServerComponentCreated(int entityID, OwnerEn owner, int templateIndex, List<Pair<int, string>> childIdChain, bool onlyOnceChild, string entityTemplateName, string nonSceneTemplateName, List<ushort> createdServerComponents, List<string> autoAddClientComponents)
        {
            // The log receives all nine arguments in the same order as the format placeholders {0}
            // to {8}.
            LoggingBase<IComponent>.RpcDebug(0, "Send NOMClient.ServerComponentCreated({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8})", entityID, owner, templateIndex, childIdChain, onlyOnceChild, entityTemplateName, nonSceneTemplateName, createdServerComponents, autoAddClientComponents);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(257);
            // The entity id here is an ordinary payload field, and the log above passes 0 as its
            // entity slot.
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            Factory<OwnerEn>.Instance.SerializeComplete(owner, writer, null);
            Factory<int>.Instance.SerializeComplete(templateIndex, writer, null);
            // The child chain is a list of int-string pairs, serialized as one value by its
            // factory.
            Factory<List<Pair<int, string>>>.Instance.SerializeComplete(childIdChain, writer, null);
            Factory<bool>.Instance.SerializeComplete(onlyOnceChild, writer, null);
            Factory<string>.Instance.SerializeComplete(entityTemplateName, writer, null);
            Factory<string>.Instance.SerializeComplete(nonSceneTemplateName, writer, null);
            // The two lists are written after the two template names, with createdServerComponents
            // before autoAddClientComponents.
            Factory<List<ushort>>.Instance.SerializeComplete(createdServerComponents, writer, null);
            Factory<List<string>>.Instance.SerializeComplete(autoAddClientComponents, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void ServerEntityDestroyed(int entityID)
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NOMClient.ServerEntityDestroyed({0})", entityID);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(258);
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        /// <summary>
        /// This is the only sender in the file with no RpcDebug call, so data sync messages leave
        /// no debug log entry.
        /// </summary>
        public static void SynchData(int entityID, byte[] data)
        {
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(259);
            Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            // The raw bytes go through Factory<byte[]>. The payload is whatever the caller
            // supplies, not shaped by this method.
            Factory<byte[]>.Instance.SerializeComplete(data, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        public static void EndOfServerFrame(int serverFrameNumber, float serverTime)
        {
            // Frame number and server time are logged and written in the same order.
            LoggingBase<IComponent>.RpcDebug(0, "Send NOMClient.EndOfServerFrame({0}, {1})", serverFrameNumber, serverTime);
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(260);
            Factory<int>.Instance.SerializeComplete(serverFrameNumber, writer, null);
            Factory<float>.Instance.SerializeComplete(serverTime, writer, null);
            NetworkServer.Instance.SendToAllClients(writer);
        }
        /// <summary>
        /// Sends a header with no payload to every client.
        /// </summary>
        public static void ServerInitialized()
        {
            LoggingBase<IComponent>.RpcDebug(0, "Send NOMClient.ServerInitialized()");
            BinaryWriter writer = NetworkServer.Instance.SerializeRpcHeader(261);
            NetworkServer.Instance.SendToAllClients(writer);
        }
    }
}
