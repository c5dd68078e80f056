/*
 * Runs the game server's per-frame loop and its lobby and system RPC handlers on top of the RakNet
 * server base. Each Update call lets the base class pump the network, then drains every player's
 * receive queue into a packet list, dispatches those packets to the static RPC targets, and ticks
 * the game logic server if one exists. Lobby handlers edit the PlayerSlots array, whose index i
 * belongs to owner i+1, and push each change back to clients. Boot handlers create the
 * GameLogicServer and move ServerState forward, while shutdown, host loss and client disconnects
 * tear it down or autosave. All static handlers reach the server through the Instance singleton,
 * so exactly one server may exist while they run.
 */
namespace Seltalia.Internal.Server
{
    using static Seltalia.Shared.NetworkShared;
    using static Seltalia.Shared.RakNetNetwork;
    using Seltalia.Internal.Shared;

    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    using Seltalia.Shared;
    using Seltalia.Server;
    using LOG = Seltalia.Server.Logging;

    // RakNetServer handles network (master server communication, broadcasting, etc...)
    // NetworkServer handles game logic (RPCs, synchronization, savegames, etc...)
    [RPCServerClass]
    public class NetworkServer : RakNetServer
    {
        /// <summary>
        /// Singleton the static RPC targets use to reach the live server; set in the constructor
        /// and cleared in Dispose.
        /// </summary>
        public static NetworkServer Instance;

        /// <summary>
        /// Process whose exit is treated as the host going missing; polled by
        /// CheckIfClientProcessDied and read once into a local because it is volatile.
        /// </summary>
        public volatile Process ClientProcess;

        /// <summary>
        /// Stays null until one of the boot RPCs runs and again after shutdown, so every use of it
        /// is guarded by a null check except in the save and single-step handlers.
        /// </summary>
        private volatile GameLogicServer gameLogicServer;
        public volatile ServerState ServerState;

        /// <summary>
        /// Set by each boot path and cleared on the first Update where IsBooted holds, so the
        /// memory dump runs once per boot.
        /// </summary>
        private bool firstUpdateAfterBoot;

        /// <summary>
        /// Counts Update calls between checks of the client process so HasExited is not queried
        /// every frame.
        /// </summary>
        private int procDiedCheckCounter = 0;

        /// <summary>
        /// Filled by FetchAndDeserializeRPCs and emptied by Handle within the same Update, so
        /// packets never carry over between frames.
        /// </summary>
        protected List<RpcPacket> rpcList = new List<RpcPacket>();

        public NetworkServer(bool useMasterServer, bool isQuickgame, bool singleplayer)
            : base(useMasterServer, isQuickgame, singleplayer, 0)
        {
            // Instance has to be assigned before ScanAvailableScenes below, because that static
            // method reads and writes through Instance.
            LOG.Assert(Instance == null, "Cannot create NetworkServer twice!");
            Instance = this;

            RemotesServer.InitServer();

            // One shared buffer and writer for all outgoing RPCs; the SendTo methods flush it and
            // reset its length after every send.
            memoryStream = new MemoryStream();
            outStream = new BinaryWriter(memoryStream);

            ProfilerShared.Init(ProfilerType.ServerTraffic);
            ProfilerShared.Init(ProfilerType.ServerHandleRPC);
            ProfilerShared.Init(ProfilerType.ServerSynch);

            ScanAvailableScenes();
        }

        public bool IsBooted
        {
            // HostMissing is not listed here, so once the host is gone only packets with an RPC_ID
            // below 255 still get through Handle.
            get { return this.ServerState == ServerState.BootingFinished || this.ServerState == ServerState.WaitForClients || this.ServerState == ServerState.GameHasStarted; }
        }

        public bool IsShutdown
        {
            // HostMissing counts as shut down, which makes HostMissing and
            // CheckIfClientProcessDied return early on later calls.
            get { return this.ServerState == ServerState.ShutdownStarted || this.ServerState == ServerState.ShutdownFinished || this.ServerState == ServerState.HostMissing; }
        }

        public bool IsSaving
        {
            get { return gameLogicServer != null && gameLogicServer.IsSaving; }
        }

        public override void Dispose()
        {
            // Disposes the game logic server before clearing Instance, since its teardown may
            // still need the singleton.
            LOG.Assert(Instance == this, "NetworkServer.Dispose called but we're not registered as instance?");

            if (gameLogicServer != null)
            {
                gameLogicServer.Dispose();
                gameLogicServer = null;
            }

            Instance = null;
            outStream.Close();

            ProfilerShared.DeInit(ProfilerType.ServerTraffic);
            ProfilerShared.DeInit(ProfilerType.ServerHandleRPC);
            ProfilerShared.DeInit(ProfilerType.ServerSynch);

            base.Dispose();
        }

        public void SendToClient(Player player, BinaryWriter outStream)
        {
            // Only the server's own writer is accepted, because the bytes are read back from
            // memoryStream rather than from the writer that was passed in.
            LOG.Assert(outStream == this.outStream, "You may only call SendToClient with the outStream we provide for you in SerializeRpcHeader()");
            LOG.Assert(memoryStream.Position > 0);

            // The writer may still be buffering, so it is flushed before the stream is copied, and
            // the length is then reset to 0 so the next RPC starts from an empty buffer.
            outStream.Flush();
            SendToClient(player, memoryStream.ToArray());
            memoryStream.SetLength(0);
        }

        private void SendToClient(Player player, byte[] data)
        {
            if (player == null)
            {
                // broadcast
                SendToAllClients(data);
            }
            else
            {
                // Unicast replies go out reliable and ordered on channel 0 at medium priority.
                player.serverSend(data, RakNet.PacketPriority.MEDIUM_PRIORITY, RakNet.PacketReliability.RELIABLE_ORDERED, 0);
            }
        }

        public void SendToAllClients(BinaryWriter outStream)
        {
            // Same rule as SendToClient: the writer has to be ours, and at least one byte has to
            // have been written since the last send.
            LOG.Assert(outStream == this.outStream, "You may only call SendToAllClients with the outStream we provide for you in SerializeRpcHeader()");
            LOG.Assert(memoryStream.Position > 0);

            outStream.Flush();
            SendToAllClients(memoryStream.ToArray());
            memoryStream.SetLength(0);
        }

        private void SendToAllClients(byte[] data)
        {
            SendBroadcast(data);
        }

        /// <summary>
        /// Drains each player's queue until serverRecv returns null, deserializes every message
        /// using the target info looked up by its RPC_ID, and tags it with the player it came from.
        /// </summary>
        public void FetchAndDeserializeRPCs()
        {
            foreach (Player p in AllPlayers)
            {
                byte[] data = p.serverRecv();
                while (data != null)
                {
                    SharedArray<byte> memIn = new SharedArray<byte>(data);
                    // The packet keeps p as its sender, which handlers such as KickPlayer and
                    // ShutdownServer later receive as their sendingPlayer argument.
                    RpcPacket packet = new RpcPacket(memIn.Get(data.Length), p);
                    
                    RPCTargetInfo rpcInfo = RemotesServer.GetRpcTargetInfo(packet.RPC_ID);
                    packet.Deserialize(rpcInfo);

                    rpcList.Add(packet);

                    data = p.serverRecv();
                }
            }
        }

        /// <summary>
        /// Dispatches the packets queued this frame in arrival order; if a handler throws, the
        /// exception reaches Update's catch after the finally block has cleared the list.
        /// </summary>
        public void Handle()
        {
            try
            {
                for (int i = 0; i < rpcList.Count; i++)
                {
                    // Once a handler has shut the server down, the remaining packets are skipped
                    // and then dropped by the Clear in finally.
                    if (IsShutdown)
                        break;// Server might have shutdown us (HandleRPC)

                    RpcPacket packet = rpcList[i];

                    // Ignore ALL packets until the server has booted, except standard URPC packets
                    if (IsBooted || packet.RPC_ID < 255)
                    {
                        LOG.RpcInfo(packet);
                        packet.Handle();
                    }
                }
            }
            finally
            {
                // Clearing in finally means a packet whose handler threw is not handled again on
                // the next frame.
                rpcList.Clear();
            }
        }

        private void CheckIfClientProcessDied()
        {
            if (IsShutdown)
                return;

            // Calls 1 to 20 return right away; on the 21st the counter is above 20, gets reset,
            // and the process is checked, so the check runs once every 21 Updates.
            if (++procDiedCheckCounter <= 20)
                return;
            procDiedCheckCounter = 0;

            Process p = this.ClientProcess; // volatile access
            // IsShutdown is tested again because the server may have shut down while the counter
            // was running up.
            if (p != null && !IsShutdown && p.HasExited)
            {
                LOG.Info("Hosting process died... RIP");
                HostMissing();
            }
        }

        /// <summary>
        /// Order matters here: network pump, receive, dispatch, game logic tick, then host-process
        /// check. Exceptions are logged and swallowed, so the next frame still runs.
        /// </summary>
        public override void Update()
        {
            try
            {
                // Fires only after a boot RPC has set the flag and ServerState has reached a
                // booted state, which may be several frames after the boot call.
                if (firstUpdateAfterBoot && IsBooted)
                {
                    firstUpdateAfterBoot = false;
                    Utils.DumpMemoryInfo("Memory firstUpdateAfterBoot");
                }

                base.Update();
                FetchAndDeserializeRPCs();
                Handle();

                if (gameLogicServer != null)
                    gameLogicServer.Update();

                CheckIfClientProcessDied();

                // The profilers are only updated while a game logic server exists, which means not
                // in the lobby.
                if (gameLogicServer != null)
                {
                    ProfilerShared.Update(ProfilerType.ServerTraffic);
                    ProfilerShared.Update(ProfilerType.ServerHandleRPC);
                    ProfilerShared.Update(ProfilerType.ServerSynch);
                }
            }
            catch (System.Exception ex)
            {
                LOG.Error(ex);
            }
        }

        #region RPC LOBBY
        /// <summary>
        /// Host-only lobby action; every assertion is paired with an if-return, so the request is
        /// rejected whether or not the assertion halts.
        /// </summary>
        [RPCTarget(SpecialRPC.LobbyKickPlayer)]
        private static void KickPlayer(ulong uniqueId, Player sendingPlayer)
        {
            LOG.Assert(!Instance.IsQuickgame, "You may not call NetworkServer.KickPlayer() on a Quickgame server.");
            if (Instance.IsQuickgame)
                return;

            LOG.Assert(sendingPlayer.IsHostingPlayer, "Only the hosting player may kick people.");
            if (!sendingPlayer.IsHostingPlayer)
                return;

            Player kickPlayer = Instance.GetPlayer(uniqueId);
            LOG.Assert(!kickPlayer.IsHostingPlayer, "Who would allow to kick the hosting player? Get real...");
            if (kickPlayer.IsHostingPlayer)
                return;

            RNetworkClient.OnKicked(kickPlayer);
        }

        /// <summary>
        /// Swaps the occupants of two slots. Out-of-range or equal indices are ignored, and so is a
        /// source slot with UniqueID 0, which marks it as empty.
        /// </summary>
        [RPCTarget(SpecialRPC.LobbyMovePlayer)]
        private static void MovePlayer(int fromIdx, int toIdx)
        {
            int maxPlayers = Instance.PlayerSlots.Length;
            if (fromIdx == toIdx || fromIdx < 0 || fromIdx >= maxPlayers || toIdx < 0 || toIdx >= maxPlayers)
                return;

            ulong uidFrom = Instance.PlayerSlots[fromIdx].UniqueID;
            if (uidFrom == 0)
                return;

            // Both UIDs are read before any write, because the first SetPlayerInfo overwrites slot
            // toIdx. Example: slot 0 holds uid 7 and slot 2 holds uid 9, so the player with uid 7
            // moves to slot 2 as owner 3 and uid 9 moves to slot 0 as owner 1.
            ulong uidTo = Instance.PlayerSlots[toIdx].UniqueID;

            Instance.SetPlayerInfo(toIdx, Instance.GetPlayer(uidFrom));
            Instance.SetPlayerInfo(fromIdx, Instance.GetPlayer(uidTo));

            RNetworkClient.OnPlayerSlotsChanged(Instance.PlayerSlots);
        }

        [RPCTarget(SpecialRPC.LobbySetFaction)]
        private static void SetFaction(ulong uniqueId, PlayerFaction faction, PlayerFaction[] availableFactions)
        {
            Player player = Instance.GetPlayer(uniqueId);
            if (player == null)
                return;
            // Factions forced by the scene for this owner cannot be changed by the player.
            if (Instance.CurrentScene.GetForcedPlayerFaction(player.Owner) != PlayerFaction.Any)
                return;

            // Owner values start at 1 and slot indices at 0, so owner 1 maps to slot 0; an
            // out-of-range owner leaves the request unapplied.
            int index = (int)player.Owner - 1;
            if (index < 0 || index >= Instance.PlayerSlots.Length)
                return;

            player.Faction = faction;
            player.AvailableFactions = availableFactions;

            // Only the Faction field of the slot is copied here; AvailableFactions is kept on the
            // Player alone.
            Instance.PlayerSlots[index].Faction = faction;

            RNetworkClient.OnPlayerSlotsChanged(Instance.PlayerSlots);
        }

        [RPCTarget(SpecialRPC.LobbySetColorIndex)]
        private static void SetColorIndex(ulong uniqueId, int index)
        {
            Player player = Instance.GetPlayer(uniqueId);
            if (player == null)
                return;
            int playerIndex = (int)player.Owner - 1;
            if (playerIndex < 0 || playerIndex >= Instance.PlayerSlots.Length)
                return;

            player.ColorIndex = index;
            Instance.PlayerSlots[playerIndex].ColorIndex = index;

            RNetworkClient.OnPlayerSlotsChanged(Instance.PlayerSlots);
        }

        [RPCTarget(SpecialRPC.LobbySetReadyInLobby)]
        private static void SetReadyInLobby(ulong uniqueId, bool ready)
        {
            Player player = Instance.GetPlayer(uniqueId);
            if (player == null)
                return;
            int playerIndex = (int)player.Owner - 1;
            if (playerIndex < 0 || playerIndex >= Instance.PlayerSlots.Length)
                return;

            // Only becoming ready is checked: if any slot that is already ready uses the same
            // colour index, the request is refused and the sender is told through PlayerColorUsed.
            // Becoming unready always succeeds.
            if (ready)
            {
                // Check if color is already in use
                for (int i = 0; i < Instance.PlayerSlots.Length; ++i)
                {
                    PlayerInfo info = Instance.PlayerSlots[i];
                    if (info.IsReadyInLobby && info.ColorIndex == player.ColorIndex)
                    {
                        RNetworkClient.PlayerColorUsed(player);
                        return;
                    }
                }
            }

            player.IsReadyInLobby = ready;
            Instance.PlayerSlots[playerIndex].IsReadyInLobby = ready;

            RNetworkClient.OnPlayerSlotsChanged(Instance.PlayerSlots);
        }

        [RPCTarget(SpecialRPC.LobbySetScene)]
        public static void SetScene(SceneInfo sceneInfo, GameMode mode)
        {
            LOG.Assert(!Instance.IsQuickgame, "You may not call NetworkServer.SetScene() on a Quickgame server");
            // The assertions only report problems; the matching if-returns below are what actually
            // reject the request.
            LOG.Assert(sceneInfo.IsCompatible(), "Cannot set incompatible SceneInfo: {0} (compatible game/save versions: {1}; {2})", sceneInfo, 0, 4);
            LOG.Assert(!Instance.IsBooted, "You may not call NetworkServer.SetScene() if server is already booted");
            
            if (Instance.IsQuickgame)
                return;
            if (!sceneInfo.IsCompatible())
                return;
            if (!sceneInfo.IsGameModeAvailable(mode))
                return;
            if (Instance.IsBooted)
                return;

            Instance.CurrentScene = sceneInfo;
            Instance.CurrentGameMode = mode;

            RNetworkClient.OnSceneChanged(Instance.CurrentScene, Instance.CurrentGameMode);

            // A savegame carries its own settings, so these replace the current ones and
            // SetGameSettings later refuses to change them.
            if (sceneInfo.IsSaveGame())
            {
                Instance.CurrentGameSettings = sceneInfo.SavedGameSettings;
                RNetworkClient.OnGameSettingsChanged(Instance.CurrentGameSettings);
            }

            // Every slot is rewritten through SetPlayerInfo so that the forced factions of the new
            // scene are applied to both occupied and empty slots.
            for (int idx = 0; idx < Instance.PlayerSlots.Length; ++idx)
            {
                OwnerEn owner = (OwnerEn)(idx + 1);
                Player player = Instance.GetPlayer(owner);
                Instance.SetPlayerInfo(idx, player);
            }

            RNetworkClient.OnPlayerSlotsChanged(Instance.PlayerSlots);
        }

        [RPCTarget(SpecialRPC.LobbySetGameSettings)]
        public static void SetGameSettings(GameSettings settings)
        {
            LOG.Assert(!Instance.IsQuickgame, "You may not call NetworkServer.SetGameSettings() on a Quickgame server");
            LOG.Assert(!Instance.IsBooted, "You may not call NetworkServer.SetGameSettings() if server is already booted");
            
            if (Instance.IsQuickgame)
                return;
            if (Instance.IsBooted)
                return;
            // Settings of a savegame scene are fixed by SetScene and cannot be changed here.
            if (Instance.CurrentScene.IsSaveGame())
                return;

            Instance.CurrentGameSettings = settings;
            RNetworkClient.OnGameSettingsChanged(settings);
        }

        /// <summary>
        /// Finds the slot from the player's current Owner (owner minus 1); an owner outside the
        /// slot range leaves everything unchanged.
        /// </summary>
        public void SetPlayerInfo(Player player)
        {
            int index = (int)player.Owner - 1;
            SetPlayerInfo(index, player);
        }

        /// <summary>
        /// Copies a player into slot idx and sets the player's Owner to idx+1, or clears the slot
        /// when player is null. Callers have to broadcast OnPlayerSlotsChanged themselves
        /// afterwards.
        /// </summary>
        public void SetPlayerInfo(int idx, Player player)
        {
            if (idx < 0 || idx >= PlayerSlots.Length)
                return;

            OwnerEn owner = (OwnerEn)(idx+1);
            if (player != null)
            {
                player.Owner = owner;
                PlayerSlots[idx].IsHostingPlayer = player.IsHostingPlayer;
                PlayerSlots[idx].PlayerName = player.Name;
                PlayerSlots[idx].UniqueID = player.UniqueID;
                // A scene-forced faction overrides whatever the player picked, and it is written
                // back onto the Player as well as onto the slot.
                PlayerFaction forced = Instance.CurrentScene.GetForcedPlayerFaction(owner);
                if (forced != PlayerFaction.Any)
                    player.Faction = forced;
                PlayerSlots[idx].Faction = player.Faction;
                PlayerSlots[idx].ColorIndex = player.ColorIndex;
                PlayerSlots[idx].IsReadyInLobby = player.IsReadyInLobby;
                PlayerSlots[idx].HasLoadedGame = player.HasLoadedGame;
            }
            else
            {
                PlayerSlots[idx].IsHostingPlayer = false;
                PlayerSlots[idx].PlayerName = null;
                // UniqueID 0 is the empty-slot marker that MovePlayer, OnClientConnected and
                // CheckAllPlayersLoadedMap test for.
                PlayerSlots[idx].UniqueID = 0;
                // An empty slot still shows the scene's forced faction for its owner, which may be
                // Any.
                PlayerSlots[idx].Faction = this.CurrentScene.GetForcedPlayerFaction(owner);
                PlayerSlots[idx].ColorIndex = 0;
                PlayerSlots[idx].IsReadyInLobby = false;
                PlayerSlots[idx].HasLoadedGame = false;
            }
        }

        [RPCTarget(SpecialRPC.SystemBootServerMap)]
        public static void BootServerMap(string mapname, string audioLanguage)
        {
            LOG.Assert(Instance.gameLogicServer == null, "BootServerMap: server already started...");
            if (Instance.gameLogicServer == null)
            {
                Instance.gameLogicServer = new GameLogicServer();
                Instance.gameLogicServer.BootServerMap(mapname, audioLanguage);
                Instance.firstUpdateAfterBoot = true;
            }
        }

        [RPCTarget(SpecialRPC.SystemBootServerSaveGame)]
        public static void BootServerSaveGame(string savename, string audioLanguage)
        {
            LOG.Assert(Instance.gameLogicServer == null, "BootServerSaveGame: server already started...");
            if (Instance.gameLogicServer == null)
            {
                Instance.gameLogicServer = new GameLogicServer();
                Instance.gameLogicServer.BootServerSaveGame(savename, audioLanguage);
                Instance.firstUpdateAfterBoot = true;
            }
        }

        [RPCTarget(SpecialRPC.SystemStartGame)]
        public static void StartGame(SceneInfo info, string audioLanguage)
        {
            LOG.Assert(Instance.ServerState == ServerState.PreBoot, "StartGame: ServerState must be PreBoot but is: {0} (info: {1})", Instance.ServerState, info);
            LOG.Assert(Instance.gameLogicServer == null, "StartGame: server already started...");
            if (Instance.ServerState == ServerState.PreBoot && Instance.gameLogicServer == null)
            {
                // A mismatch only produces a warning, because the scene info passed in replaces
                // CurrentScene either way.
                if (!Instance.CurrentScene.IsEqual(info, true))
                    LOG.Warn("StartGame: CurrentScene != info, you have to call SetScene first with the correct SceneInfo. ({0} != {1})", Instance.CurrentScene, info);

                Instance.CurrentScene = info;
                Instance.ServerState = ServerState.BootingStarted;
                Instance.gameLogicServer = new GameLogicServer();
                // An empty FileName means a fresh map loaded by SceneName; any other value is
                // loaded as a savegame file.
                if (string.IsNullOrEmpty(info.FileName))
                    Instance.gameLogicServer.BootServerMap(info.SceneName, audioLanguage);
                else
                    Instance.gameLogicServer.BootServerSaveGame(info.FileName, audioLanguage);
                Instance.firstUpdateAfterBoot = true;
            }
        }

        [RPCTarget(SpecialRPC.SystemBootServer)]
        private static void StartGameWithBootParam(BootServerParameter param, string audioLanguage)
        {
            LOG.Assert(Instance.ServerState == ServerState.PreBoot, "StartGame: ServerState must be PreBoot but is: {0}", Instance.ServerState);
            LOG.Assert(Instance.gameLogicServer == null, "StartGame: server already started...");
            if (Instance.ServerState == ServerState.PreBoot && Instance.gameLogicServer == null)
            {
                Instance.ServerState = ServerState.BootingStarted;

                // The level is loaded before the GameLogicServer is created and booted with the
                // same parameters.
                Seltalia.Server.RLoadingManager.OldMultiplayerLoadLevelDirect(param.loadedLevelName);
                Instance.gameLogicServer = new GameLogicServer();
                Instance.gameLogicServer.BootServer(param);
                Instance.firstUpdateAfterBoot = true;
            }
        }

        [RPCTarget(SpecialRPC.SystemPlayerHasLoadedMap)]
        private static void PlayerHasLoadedMap(Player sendingPlayer)
        {
            // The flag is set on the Player first, because SetPlayerInfo copies HasLoadedGame from
            // the player into the slot.
            sendingPlayer.HasLoadedGame = true;
            Instance.SetPlayerInfo(sendingPlayer);
            RNetworkClient.OnPlayerSlotsChanged(Instance.PlayerSlots);

            Instance.CheckAllPlayersLoadedMap();
        }

        [RPCTarget(SpecialRPC.SystemForceStartGame)]
        private static void ForceStartGame()
        {
            SetServerSpeed(1.0f);

            LOG.Assert(Instance.ServerState == ServerState.WaitForClients || Instance.ServerState == ServerState.GameHasStarted, "Unexpected ServerState: {0}", Instance.ServerState);
            Instance.ServerState = ServerState.GameHasStarted;
            RLoadingManager.OnGameServerStarted(Instance.ServerState);
            Instance.SetTimeout(Config.NetworkTimeoutNormal);
        }

        [RPCTarget(SpecialRPC.SystemShutdownServer)]
        public static void ShutdownServer(Player sendingPlayer)
        {
            LOG.Assert(sendingPlayer.IsHostingPlayer, "Only the hostingPlayer may shutdown the server (Player: {0})", sendingPlayer);
            if (sendingPlayer.IsHostingPlayer)
                Instance.DoShutdownServer();
        }

        /// <summary>
        /// ServerState becomes ShutdownStarted before the game logic is torn down, so that
        /// IsShutdown already holds during teardown and HostMissing and Handle stop early.
        /// </summary>
        public void DoShutdownServer()
        {
            ServerState = ServerState.ShutdownStarted;
            Seltalia.Server.RLoadingManager.OnServerShutdownStarted(ServerState);

            if (gameLogicServer != null)
            {
                gameLogicServer.ShutdownServer();
                gameLogicServer.Dispose();
                gameLogicServer = null;
            }

            ServerState = ServerState.ShutdownFinished;
            Seltalia.Server.RLoadingManager.OnServerShutdownFinished(ServerState);
        }

        [RPCTarget(SpecialRPC.SystemSetSpeed)]
        public static void SetServerSpeed(float speed)
        {
            LOG.NetworkInfo(null, "NetworkServer.SetServerSpeed: {0}", speed);
            
            if (Instance.gameLogicServer != null)
                Instance.gameLogicServer.SetSpeed(speed);
        }

        [RPCTarget(SpecialRPC.SystemDoOneServerStep)]
        public static void DoOneServerStep()
        {
            Instance.gameLogicServer.DoOneStep();
        }

        [RPCTarget(SpecialRPC.SystemDoSaveGame)]
        public static void DoSaveGame(string filename, SavedClientData clientData, Player sendingPlayer)
        {
            LOG.Assert(sendingPlayer.IsHostingPlayer, "Only the hosting player may save the game (Player: {0})", sendingPlayer);
            if (sendingPlayer.IsHostingPlayer)
                Instance.gameLogicServer.DoSaveGame(filename, clientData);
        }

        [RPCTarget(SpecialRPC.SystemDeleteSaveGame)]
        public static void DeleteSaveGame(string filename, Player sendingPlayer)
        {
            LOG.Assert(sendingPlayer.IsHostingPlayer, "Only the hosting player may delete a savegame (Player: {0})", sendingPlayer);
            // Only the host may delete, and an empty filename is ignored.
            if (sendingPlayer.IsHostingPlayer && !string.IsNullOrEmpty(filename))
            {
                LOG.Info("Delete savegame: {0}", filename);
                try
                {
                    string fullPath = Utils.GetSavegamePath(filename);
                    // The savegame and its .png companion are deleted in that order; File.Delete
                    // does not throw for a missing file, and any other error is logged and not
                    // passed on to the caller.
                    File.Delete(fullPath);
                    File.Delete(fullPath + ".png");
                }
                catch (System.Exception ex)
                {
                    LOG.Error(ex);
                }
            }
        }


        [RPCTarget(SpecialRPC.LobbyScanAvailableScenes)]
        public static void ScanAvailableScenes()
        {
            // Called from the constructor as well as by RPC, which is why it relies on Instance
            // being assigned first.
            Instance.AvailableScenes = SceneInfo.ScanAllSceneInfos();

            foreach (SceneInfo info in Instance.AvailableScenes)
            {
                // Uses the first scene named multi_201, compared without regard to case, as the
                // quickgame scene.
                if (info.SceneName.EqualsIgnoreCase("multi_201"))
                {
                    Instance.QuickgameScene = info;
                    break;
                }
            }

            // Quickgame servers skip the lobby choices and get a fixed scene, game mode and
            // settings.
            if (Instance.IsQuickgame)
            {
                Instance.CurrentScene = Instance.QuickgameScene;
                Instance.CurrentGameMode = GameMode.Domination;
                Instance.CurrentGameSettings = new GameSettings
                {
                    FastGame = false,
                    StartingDungeonTier = 1,
                    VictoryPoints = 2000,
                    StartGold = 500
                };
            }

            RNetworkClient.OnAvailableScenesChanged(Instance.AvailableScenes);
            RNetworkClient.OnSceneChanged(Instance.CurrentScene, Instance.CurrentGameMode);
        }

        [RPCTarget(SpecialRPC.SystemReloadConfig)]
        public static void ReloadConfig()
        {
            Config.ReloadConfig();
        }

        [RPCTarget(SpecialRPC.LobbyIngameChatServer)]
        public static void IngameChatMessage(Player sendingPlayer, ChatLine line, OwnerEn recipient)
        {
            // Name and sender are overwritten from the server's record of the connection,
            // replacing whatever the client put in the line.
            line.PlayerName = sendingPlayer.Name;
            line.Sender = (byte)sendingPlayer.Owner;

            if (line.Type == ChatLineType.All)
                RChatManager.RecvIngameChat(null, line);
            else if (line.Type == ChatLineType.Team)
            {
                AllianceEn alliance = PlayerStats.GetAlliance(sendingPlayer.Owner);
                // Team chat from a player with no alliance is dropped.
                if (alliance == AllianceEn.None)
                    return;

                // Visits owners 1 through 4 and delivers to each one in the sender's alliance,
                // including the sender itself.
                for (int owner = 1; owner <= 4; ++owner)
                {
                    OwnerEn p = (OwnerEn)owner;
                    AllianceEn checkA = PlayerStats.GetAlliance(p);
                    if (alliance != checkA)
                        continue;

                    RChatManager.RecvIngameChat(p, line);
                }
            }
            else if (line.Type == ChatLineType.Private)
            {
                // Private lines are delivered to both the sender and the recipient; line types
                // other than All, Team and Private are ignored.
                RChatManager.RecvIngameChat(sendingPlayer, line);
                RChatManager.RecvIngameChat(recipient, line);
            }
        }

        private void CheckAllPlayersLoadedMap()
        {
            // Looks only at the first CurrentScene.PlayerCount slots and returns as soon as an
            // occupied slot has not loaded. Example: with PlayerCount 4 and only slots 0 and 2
            // occupied, the game starts once those two have loaded.
            for (int i = 0; i < CurrentScene.PlayerCount; i++)
            {
                if (PlayerSlots[i].UniqueID == 0)
                    continue; // kein Spieler in diesem slot, ignorieren

                if (!PlayerSlots[i].HasLoadedGame)
                    return;
            }

            // The server runs at normal speed and switches to the normal network timeout once
            // every player is in.
            SetServerSpeed(1.0f);

            LOG.Assert(this.ServerState == ServerState.WaitForClients || this.ServerState == ServerState.GameHasStarted, "Unexpected ServerState: {0}", this.ServerState);
            this.ServerState = ServerState.GameHasStarted;
            RLoadingManager.OnGameServerStarted(Instance.ServerState);
            SetTimeout(Config.NetworkTimeoutNormal);
        }
        #endregion

        #region Events
        protected override void OnMasterServerConnectionFailed(RakNet.SystemAddress systemAddress, ulong guid, ConnectionFailedReason reason)
        {
            base.OnMasterServerConnectionFailed(systemAddress, guid, reason);
            LOG.Assert(ServerState == ServerState.PreBoot, "Expected ServerState PreBoot but it is: {0}", ServerState);
            // DoShutdownServer below sets ShutdownStarted and then ShutdownFinished again, so the
            // state ends at ShutdownFinished.
            ServerState = ServerState.ShutdownFinished;
            Instance.DoShutdownServer();
        }

        protected override void OnClientChangedName(Player player)
        {
            base.OnClientChangedName(player);
            SetPlayerInfo(player);
            // The renamed player's slot is refreshed first so the broadcast slots carry the new
            // name.
            RNetworkClient.OnPlayerSlotsChanged(playerSlots);
        }

        protected override void OnVersionMismatch(ushort requiredMasterServerVersion, ushort requiredGameVersion)
        {
            base.OnVersionMismatch(requiredMasterServerVersion, requiredGameVersion);
            LOG.Assert(ServerState == ServerState.PreBoot, "Expected ServerState PreBoot but it is: {0}", ServerState);
            Instance.DoShutdownServer();
        }

        protected override void OnCreateSessionIdAnswer(int id)
        {
            base.OnCreateSessionIdAnswer(id);
            RNetworkClient.SetSessionId(id);
        }

        protected override void OnClientConnected(Player player)
        {
            base.OnClientConnected(player);

            // The count already includes the new player. Example: with a scene PlayerCount of 2,
            // the third connection sees a count of 3 and is turned away as full.
            int count = AllPlayers.Count;
            if (count > 1)
            {
                if (count > CurrentScene.PlayerCount)
                {
                    RLoadingManager.OnServerIsFull(player);
                    return;
                }
            }

            // If count == 1, we're the Host Player. Must be accepted.
            if (this.ServerState != ServerState.PreBoot)
            {
                RLoadingManager.OnServerAlreadyStarted(player);
                return;
            }

            // Compatible, find a free slot for the player.
            for (int i = 0; i < PlayerSlots.Length; i++)
            {
                PlayerInfo info = PlayerSlots[i];
                if (info.UniqueID == 0)
                {
                    // Horde is the default faction for a new player; SetPlayerInfo replaces it if
                    // the scene forces a faction for that slot.
                    player.Faction = PlayerFaction.Horde;
                    SetPlayerInfo(i, player);
                    break;
                }
            }

            // Sends the complete lobby state (scenes, current scene and mode, settings, slots and
            // session id) so the client can build its lobby view.
            RNetworkClient.OnAvailableScenesChanged(AvailableScenes);
            RNetworkClient.OnSceneChanged(CurrentScene, CurrentGameMode);
            RNetworkClient.OnGameSettingsChanged(CurrentGameSettings);
            RNetworkClient.OnPlayerSlotsChanged(playerSlots);
            RNetworkClient.SetSessionId(this.SessionId);
        }

        protected override void OnClientDisconnected(Player player)
        {
            base.OnClientDisconnected(player);

            RLoadingManager.OnPlayerDisconnected(player.Owner, player.Name);

            // Losing the host triggers HostMissing, which autosaves when a game is running.
            if (player.IsHostingPlayer)
            {
                //in case the is still further data in the network queue from the host, ignore it.
                LOG.Debug("Hosting player has disconnected");
                HostMissing();
            }

            // The player's slot is located by UniqueID and cleared.
            for (int i = 0; i < PlayerSlots.Length; i++)
            {
                if (PlayerSlots[i].UniqueID == player.UniqueID)
                {
                    SetPlayerInfo(i, null);
                    break;
                }
            }

            RNetworkClient.OnPlayerSlotsChanged(PlayerSlots);
            
            // Dont wait for the player anymore
            if (this.ServerState == ServerState.WaitForClients)
                CheckAllPlayersLoadedMap();
        }

        /// <summary>
        /// Runs its body only once, because after the first call IsShutdown holds; an autosave is
        /// written only when a game logic server exists.
        /// </summary>
        public void HostMissing()
        {
            if (IsShutdown)
                return;

            ServerState = ServerState.HostMissing;

            if (gameLogicServer != null)
            {
                LOG.Info("...but GameLogicServer still booted, uhoh... let's make an autosave");
                gameLogicServer.DoSaveGame("autosave", default(SavedClientData));
            }
            // else we're not ingame, just died while choosing a level.
        }
        #endregion
    }
}
