/*
 * Client-side connection to the game server, kept as a single static instance that is registered
 * in the constructor and cleared in Dispose. Incoming packets are sorted in FetchRPCs: low-ID
 * system RPCs are handled on the next Update, and all other RPCs are grouped into ServerFrame
 * objects that are only handled once their closing packet arrives. Outgoing RPCs are written into
 * one shared MemoryStream/BinaryWriter pair and sent with SendToServer. Static RPC targets copy
 * lobby state from the server into the instance and raise its events. Pause, save, autosave and
 * shutdown helpers also coordinate with the server and with LoadingManager.
 */
#define ENABLE_PROFILER

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Seltalia.Client;
using Seltalia.Shared;
using RakNet;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Seltalia.Internal.Client
{
	[RPCClientClass]
	public class NetworkClient : RakNetClient
	{
		/// <summary>
		/// Backing delegate for OnNetworkClientCreated; it is invoked by the Instance setter
		/// whenever a non-null client is assigned.
		/// </summary>
		static Action onNetworkClientCreated;
		
		/// <summary>
		/// The single live client; the static RPC targets below all reach client state through it,
		/// so they assume it is non-null.
		/// </summary>
		static NetworkClient instance;
		
		/// <summary>
		/// Frames whose end-of-frame packet (ID 260) has arrived; Update handles them in arrival
		/// order when HandleGameLogicRPCs is true.
		/// </summary>
		Queue<ServerFrame> completeServerFrames = new Queue<ServerFrame>();
		/// <summary>
		/// Collects game-logic RPCs until ID 260 closes it; a fresh frame replaces it each time it
		/// is queued.
		/// </summary>
		ServerFrame incompleteServerFrame = new ServerFrame();
		/// <summary>
		/// System RPCs (ID below 255) gathered by FetchRPCs and handled, then disposed, in the same
		/// Update call.
		/// </summary>
		List<NetworkShared.RpcPacket> systemRPCs = new List<NetworkShared.RpcPacket>();

		bool isGameServerInitialized = false;
		bool startLevelNextUpdate = false;
		SceneInfo startSceneInfo;

		/// <summary>
		/// Faction that OnGameServerConnectionAccepted sends to the server for a quickgame.
		/// </summary>
		public PlayerFaction QuickgameFaction;
		
		public NetworkClient(bool useMasterServer, bool isQuickgame, bool isSingleplayer)
			: base(useMasterServer, isQuickgame, isSingleplayer, 0)
		{
			// If the assert does not stop execution, the older client is disposed, which also sets
			// Instance back to null before this one is registered.
			Assert(Instance == null, "Cannot create NetworkClient twice");

			if (Instance != null)
				Instance.Dispose();
			
			// Assigning Instance raises OnNetworkClientCreated for subscribers that are already
			// attached.
			NetworkClient.Instance = this;

			RemotesClient.InitClient();		// Needs to be called after ClientState.IsConnectedToServer is initialized

			// The writer and stream are reused for every outgoing RPC; SendToServer truncates the
			// stream after each send.
			this.memoryStream = new MemoryStream();
			this.outStream = new BinaryWriter(memoryStream);
			
			ProfilerShared.Init(ProfilerType.ClientTraffic);
			ProfilerShared.Init(ProfilerType.ClientHandleRPC);

			LoadingManager.OnNetworkClientCreated();
		}
		/// <summary>
		/// A handler added while a client already exists is also called once right away, so late
		/// subscribers do not miss the creation event.
		/// </summary>
		public static event Action OnNetworkClientCreated {
			add {
				onNetworkClientCreated += value;
				if (Instance != null)
					value();
			}
			remove { onNetworkClientCreated -= value; }
		}

		public static NetworkClient Instance 
		{ 
			get { return instance; } 
			// Only a non-null value raises the event; Dispose sets null without notifying anyone.
			private set { 
				instance = value;
				
				if (value != null)
					if (onNetworkClientCreated != null)
						onNetworkClientCreated();
			} 
		}
		
		#region IDisposable

		public override void Dispose () 
		{
			// Runs before Instance is cleared and before base.Dispose disconnects.
			UtilsClient.CheckKillOwnSpawnedServerProcess();

			Assert(Instance == this, "NetworkClient.Dispose called but we're not registered as instance?");
			NetworkClient.Instance = null;

			// Closing the BinaryWriter also closes the MemoryStream underneath it, so no further
			// sends are possible on this instance.
			outStream.Close();

			ProfilerShared.DeInit(ProfilerType.ClientTraffic);
			ProfilerShared.DeInit(ProfilerType.ClientHandleRPC);

			base.Dispose();			// IMPORTANT: This will call Disconnect() which resets all those ClientStates.
		}

		#endregion

		/// <summary>
		/// Accepts only the client's own writer, so the bytes sent are whatever was written since
		/// the last send, header included.
		/// </summary>
		public void SendToServer(BinaryWriter outStream)
		{
			Assert(outStream == this.outStream, "You may only call SendToServer with the outStream we provide for you in SerializeRpcHeader()");	// If this fail you're sending to server without an RPC Header!  You can only call this function if SerializeRPCHeader has been called to initialize the outStream for you (in RPCClientBase.SerializeRPC())
			Assert(memoryStream.Position > 0);	// If this fails you're trying to send an empty RPC.  Check the packet you're sending.

			outStream.Flush();

			// ToArray copies the whole stream content whatever its Position, so the flush above
			// must come first.
			SendToServer(memoryStream.ToArray());
			// Truncating to zero also resets Position, so the next RPC starts at offset 0 and the
			// non-empty assert measures only new data.
			memoryStream.SetLength (0);	// Reset position
		}
		
		void SendToServer(byte[] data)
		{
			Send(data);
		}

		public bool IsPaused { get; private set; }

		/// <summary>
		/// Example: pausing in a non-multiplayer scene with clientOnly true sets Time.timeScale to
		/// 0 but leaves the server speed unchanged; in a multiplayer scene only IsPaused and the
		/// event change.
		/// </summary>
		public void PauseGame(bool pause, bool clientOnly = false)
		{
			IsPaused = pause;
			bool currentSceneIsMultiplayer = UtilsClient.CurrentSceneInfo.IsMultiplayer();
			if (!clientOnly && !currentSceneIsMultiplayer)
				RNetworkServer.SetServerSpeed(pause ? 0 : 1);
			if (!currentSceneIsMultiplayer)
				Time.timeScale = pause ? 0 : 1;
			if (OnPausedGame != null)
				OnPausedGame(pause);
		}

		public event Action<bool> OnPausedGame;

		/// <summary>
		/// False when no client exists; otherwise it reflects the ready packet (ID 261) seen in
		/// FetchRPCs.
		/// </summary>
		public static bool IsGameServerInitialized { get { return Instance != null && Instance.isGameServerInitialized; } }

		public event Action AvailableScenesChanged;
		public event Action OnCurrentSceneChanged;
		public event Action OnCurrentGameSettingsChanged;
		public event Action PlayerSlotsChanged;
		public event Action OnPlayerColorUsed;

		public event Action OnSavingGameStarted;
		public event Action<bool> OnSavingGameFinished;

		public event Action OnServerShutdownBegins;

		public event Action OnGotKicked;
		public event Action<ushort, ushort> OnWrongVersion;
		/// <summary>
		/// Absolute Time.time at which Update triggers an autosave; zero disables autosaving.
		/// </summary>
		float nextAutosaveTime;
		/// <summary>
		/// Example: with an interval of 300 at Time.time 100, the next autosave is due after 400.
		/// Non-hosting players, multiplayer scenes, a missing GameOverManagerUI, a won or lost
		/// game, or a non-positive interval all set the value to 0.
		/// </summary>
		public void ResetAutosaveCounter()
		{
			var goUI = ManagerBehaviour<GameOverManagerUI>.Instance;

			if (LocalPlayer.IsHostingPlayer && Config.AutosaveInterval > 0 && !CurrentScene.IsMultiplayer() && goUI != null && !goUI.HasWon && !goUI.HasLost)
				nextAutosaveTime = Time.time + Config.AutosaveInterval;
			else
				nextAutosaveTime = 0;
		}

		/// <summary>
		/// Drains every packet RakNet has buffered unless the ready packet (ID 261) arrives; then
		/// it returns early and the remaining packets wait for the next call.
		/// </summary>
		public void FetchRPCs()
		{
			for (var slice = Receive(); slice.NotNull; slice = Receive())
			{
				NetworkShared.RpcPacket rpc = new NetworkShared.RpcPacket(slice, null);
				// IDs from 0 to 254 are system RPCs; 255 and above are game-logic traffic.
				if (rpc.RPC_ID < 255)
				{
					systemRPCs.Add(rpc);
					continue;
				}
				if (rpc.RPC_ID == 260)	// Server update complete indicator
				{
					// The closing packet is stored in the frame rather than disposed;
					// ServerFrame.Handle runs it and ServerFrame.Dispose releases it.
					incompleteServerFrame.SetEndOfFrame(rpc);
					completeServerFrames.Enqueue(incompleteServerFrame);
					incompleteServerFrame = new ServerFrame();
					continue;
				}
				if (rpc.RPC_ID == 261)	// Game server ready indicator
				{
					rpc.Dispose();
					isGameServerInitialized = true;
					Debug("NetworkClient ServerInitialized");
					return;
				}
				incompleteServerFrame.AddRpcPacket(rpc);
			}
		}
		
		/// <summary>
		/// Polls base.Update about once per millisecond; Thread.Sleep(1) can sleep longer, so the
		/// real wait may exceed the timeout. Example: 5 seconds gives 5000 tries. A timeout of zero
		/// or less returns false without checking the connection.
		/// </summary>
		public bool WaitForConnection(int timeoutInSeconds)
		{
			// Process 1000 times per second
			for (int i=0; i < 1000 * timeoutInSeconds; i++) 
			{
				if (IsConnectedToGameServer)
					return true;

				base.Update();
				Thread.Sleep(1);
			}

			return false;
		}
		
		/// <summary>
		/// This function is called during Update();
		/// </summary>
		public override void Update()
		{
			// RakNet is pumped first so that FetchRPCs below sees packets received in this same
			// call.
			ProfilerShared.Start(ProfilerType.ClientHandleRPC, "RakNet");
			base.Update();
			ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "RakNet");

			if (IsConnectedToGameServer)
			{
				// Autosave is checked before the incoming RPCs are processed.
				if (nextAutosaveTime > 0 && Time.time > nextAutosaveTime)
					DoSaveGame("autosave");

				ProfilerShared.Start(ProfilerType.ClientHandleRPC, "FetchRPCs");
				FetchRPCs();
				ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "FetchRPCs");
				
				ProfilerShared.Start(ProfilerType.ClientHandleRPC, "SystemRPCs");
				// Index-based loop; a handler that throws stops the loop and the exception leaves
				// Update.
				for (int index = 0; index < systemRPCs.Count; index++)
				{
					var rpc = systemRPCs[index];
					try
					{
						ProfilerShared.Start(ProfilerType.ClientHandleRPC, "Deserialize SystemRPC");
						rpc.Deserialize(RemotesClient.GetRpcTargetInfo(rpc.RPC_ID));
						ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "Deserialize SystemRPC");
						
						ProfilerShared.Start(ProfilerType.ClientHandleRPC, rpc.RpcTargetInfo.Name);
						rpc.Handle();
						ProfilerShared.Stop(ProfilerType.ClientHandleRPC, rpc.RpcTargetInfo.Name);
					}
					catch
					{
						// The list is cleared before the exception propagates, so the same RPCs
						// are not handled again in the next update.
						systemRPCs.Clear();
						throw;
					}
					finally
					{
						// Each system RPC is disposed even if its handler throws.
						rpc.Dispose(); // Game logic RPCs are disposed in ServerFrame.Handle()
					}
				}
				systemRPCs.Clear();
				ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "SystemRPCs");
				
				// When game-logic handling is off, complete frames stay queued and are handled on
				// a later Update or dropped by OnServerShutdownFinished.
				if (HandleGameLogicRPCs)
				{
					while(completeServerFrames.Count > 0)
					{
						ProfilerShared.Start(ProfilerType.ClientHandleRPC, "HandleServerFrame");
						// The using block disposes each frame, and with it the end-of-frame
						// packet, even if handling throws.
						using (var serverFrame = completeServerFrames.Dequeue())
						{
							serverFrame.Handle(this);
						}
						ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "HandleServerFrame");
					}
				}
			}
			
		    ProfilerShared.Update(ProfilerType.ClientTraffic);
			ProfilerShared.Update(ProfilerType.ClientHandleRPC);
		}

		public int SessionId { get; private set; }
		public ulong LocalPlayerUniqueID { get { return LocalPlayer.UniqueID; } }
		
		/// <summary>
		/// Outside single player the returned data is empty. Otherwise it holds a 185 by 104
		/// screenshot, the fog texture of the first terrain that has FogOfWarOutside, and the
		/// camera target.
		/// </summary>
		SavedClientData GetClientData()
		{

			SavedClientData clientData = new SavedClientData();
			if (OwnerClient.Myself != OwnerEn.SinglePlayer)
				return clientData;

			clientData.ScreenShot = GodsCamera.instance.MakeScreenShot (185, 104);

			foreach (EvilTerrain evilTerrain in EvilTerrain.EvilTerrains) {
				FogOfWarOutside fog = evilTerrain.GetComponent<FogOfWarOutside>();
				if(fog != null){
					clientData.FowTexture = fog.SaveFowTexturePNG();
					break;
				}
			}

			clientData.CameraLookatPos = GodsCamera.instance.LookAtPosition;

			return clientData;
		}

		[RPCTarget]
		static void ApplyClientData(SavedClientData clientData)
		{
			foreach (EvilTerrain evilTerrain in EvilTerrain.EvilTerrains){
				FogOfWarOutside fog = evilTerrain.GetComponent<FogOfWarOutside>();
				if(fog != null){
					fog.LoadFowTexture(clientData.FowTexture);
					break;
				}
			}

			// In multiplayer the saved camera position is ignored and the camera looks at the
			// local player's throne heart instead.
			if (UtilsClient.CurrentSceneInfo.IsMultiplayer ()) {
				GodsCamera.instance.LookAtPosition = ThroneRoomClient.GetInstance (OwnerClient.Myself).Heart.transform.position.ToPos();
			} else {
				GodsCamera.instance.LookAtPosition = clientData.CameraLookatPos;
			}
		}

		/// <summary>
		/// Collects client data, asks the server to save, then reschedules the next autosave; a
		/// manual save therefore also pushes the autosave back.
		/// </summary>
		public void DoSaveGame(string name)
		{
			SavedClientData clientData = GetClientData();
			RNetworkServer.DoSaveGame(name, clientData);

			ResetAutosaveCounter();

			// Outside multiplayer, the first save turns on ShowContinue and writes the config;
			// later saves skip the write.
			if (!Config.ShowContinue)
				if (!UtilsClient.CurrentSceneInfo.IsMultiplayer())
				{
					Config.ShowContinue = true;
					Config.WriteConfig();
				}
		}

		public void _EditorSetScene(SceneInfo sceneInfo)
		{
			CurrentScene = sceneInfo;
		}

		#region RakNetNetwork

		protected override void OnMasterServerConnectionFailed(SystemAddress systemAddress, ulong guid, RakNetNetwork.ConnectionFailedReason reason)
		{
			base.OnMasterServerConnectionFailed(systemAddress, guid, reason);
			// Tells LoadingManager whether a session join was in progress when the master
			// connection failed.
			LoadingManager.OnMasterConnectionFailed(IsConnectingToSessionId != 0);
		}

		protected override void OnMasterServerDisconnected(SystemAddress systemAddress, ulong guid)
		{
			base.OnMasterServerDisconnected(systemAddress, guid);
			LoadingManager.OnMasterDisconnected();
		}

		protected override void OnVersionMismatch(ushort requiredMasterServerVersion, ushort requiredGameVersion)
		{
			Debug("OnVersionMismatch({0}, {1})", requiredMasterServerVersion, requiredGameVersion);
			if (OnWrongVersion != null)
				OnWrongVersion(requiredMasterServerVersion, requiredGameVersion);

			LoadingManager.OnWrongVersion(requiredMasterServerVersion, requiredGameVersion);
		}

		/// <summary>
		/// Starts a local server, reports failures through Error, then connects this client to it.
		/// </summary>
		protected override void OnQuickgameStartAsServer()
		{
			base.OnQuickgameStartAsServer();
			if (!UtilsClient.StartServer(true, true, false))
				Error("OnQuickgameStartAsServer(): StartServer failed");


			if (!Instance.IsConnectingToGameServer)
				Error("OnQuickgameStartAsServer(): IsConnectingToGameServer is false");
			
			Instance.ConnectToGame();
		}

		protected override void OnGameServerConnectionAccepted(ulong serverGuid)
		{
			base.OnGameServerConnectionAccepted(serverGuid);

			LocalPlayer.Name = GlobalPlatformManager.GetPersonaName();

			// In a quickgame the client picks QuickgameFaction and marks itself ready as soon as
			// it is accepted, with no lobby interaction.
			if (IsQuickgame)
			{
				RNetworkServer.SetFaction(LocalPlayer.UniqueID, QuickgameFaction, UtilsClient.GetAvailableFactions());

				RNetworkServer.SetReadyInLobby(LocalPlayer.UniqueID, true);

			}
		}

		[RPCTarget(SpecialRPC.SystemOnServerSpeedChanged)]
		public static void OnServerSpeedChanged(float speed)
		{
		}

		[RPCTarget(SpecialRPC.SystemOnSavingGameStarted)]
		public static void OnSavingStarted()
		{
			// The loading timeout stays in effect until OnSavingFinished restores the normal one.
			Instance.SetTimeout(Config.NetworkTimeoutLoading);

			if (Instance.OnSavingGameStarted != null)
				Instance.OnSavingGameStarted();
		}

		[RPCTarget(SpecialRPC.SystemOnSavingGameFinished)]
		public static void OnSavingFinished(bool success)
		{
			Instance.SetTimeout(Config.NetworkTimeoutNormal);
			if (Instance.OnSavingGameFinished != null)
				Instance.OnSavingGameFinished(success);
		}

		#endregion

		protected override void OnGameServerDisconnected(bool clientStartedDisconnectGame)
		{
			// Only a disconnect the server starts is reported to LoadingManager; one the client
			// starts is ignored here.
			if (!clientStartedDisconnectGame)
				LoadingManager.OnServerDisconnected();
		}
		
		#region RPCs

		[RPCTarget(SpecialRPC.LobbySetSessionId)]
		static void SetSessionId(int id)
		{
			Instance.SessionId = id;
		}

		[RPCTarget(SpecialRPC.LobbyOnSceneChanged)]
		static void OnSceneChanged(SceneInfo sceneInfo, GameMode gameMode)
		{
			Instance.CurrentScene = sceneInfo;
			Instance.CurrentGameMode = gameMode;
			if (Instance.OnCurrentSceneChanged != null)
				Instance.OnCurrentSceneChanged();
		}

		[RPCTarget(SpecialRPC.LobbyOnGameSettingsChanged)]
		static void OnGameSettingsChanged(GameSettings settings)
		{
			Instance.CurrentGameSettings = settings;
			if(Instance.OnCurrentGameSettingsChanged != null)
				Instance.OnCurrentGameSettingsChanged();
		}

		[RPCTarget(SpecialRPC.LobbyOnPlayerSlotsChanged)]
		static void OnPlayerSlotsChanged(NetworkShared.PlayerInfo[] playerSlots)
		{
			// Slot index maps to owner as index + 1; example: the local player found in slot 0
			// becomes OwnerEn value 1.
			Assert (playerSlots.Length == 4, "We always wanna have four playerslots!");

			Instance.playerSlots = playerSlots;
			for (int i=0;i<playerSlots.Length;i++)
			{
				if (playerSlots[i].UniqueID == Instance.LocalPlayer.UniqueID)
				{
					var owner = (OwnerEn)(i + 1);
					OwnerClient.SetMyself(owner);
					Instance.LocalPlayer.Owner = owner;
					Instance.LocalPlayer.IsHostingPlayer = playerSlots[i].IsHostingPlayer;
					Instance.LocalPlayer.Faction = playerSlots[i].Faction;
					Instance.LocalPlayer.ColorIndex = playerSlots[i].ColorIndex;
				    Instance.LocalPlayer.IsReadyInLobby = playerSlots[i].IsReadyInLobby;
				    Instance.LocalPlayer.HasLoadedGame = playerSlots[i].HasLoadedGame;
				}
			}

			if (Instance.PlayerSlotsChanged != null)
				Instance.PlayerSlotsChanged();


			// Only the hosting player of a quickgame that has not started loading checks
			// readiness. Example: with PlayerCount 2, slots 0 and 1 must both be ready. A
			// PlayerCount of 0 leaves allReady true and starts the game.
			if (Instance.LocalPlayer.IsHostingPlayer && Instance.IsQuickgame && LoadingManager.GetServerState() == LoadingManager.ServerState.None)
			{
				bool allReady = true;
				for(int n=0; n < Instance.PlayerSlots.Length && n < Instance.CurrentScene.PlayerCount; ++n)
				{
					allReady &= Instance.PlayerSlots[n].IsReadyInLobby;
				}

				if (allReady)
					LoadingManager.StartGame();
			}
		}

		[RPCTarget(SpecialRPC.LobbyOnKicked, receiverRequired: true)]
		static void OnKicked()
		{
			if (Instance.OnGotKicked != null)
				Instance.OnGotKicked();
			// Listeners are told about the kick before the client disconnects.
			Instance.DisconnectFromGame();
		}

		[RPCTarget(SpecialRPC.LobbyPlayerColorUsed, receiverRequired: true)]
		static void PlayerColorUsed()
		{
			if (Instance.OnPlayerColorUsed != null)
				Instance.OnPlayerColorUsed();
		}

		[RPCTarget(SpecialRPC.LobbyOnAvailableScenesChanged)]
		static void OnAvailableScenesChanged(List<SceneInfo> availableScenes)
		{
			Instance.AvailableScenes = availableScenes;
			if (Instance.AvailableScenesChanged != null)
				Instance.AvailableScenesChanged();
		}

		/// <summary>
		/// Only raises OnServerShutdownBegins; no state changes here.
		/// </summary>
		public void OnServerShutdownStarted()
		{
			if (OnServerShutdownBegins != null)
				OnServerShutdownBegins();
		}

		/// <summary>
		/// Clears the ready flag and disconnects before dropping all queued and partial frames, so
		/// buffered game-logic RPCs from the old server are never handled.
		/// </summary>
		public void OnServerShutdownFinished()
		{
			if (NOMClient.Instance != null)
				NOMClient.Instance.OnServerShutdown();

			Instance.isGameServerInitialized = false;
			Instance.DisconnectFromGame();
			Instance.ClearCompleteServerFrames();
			Instance.ClearIncompleteServerFrame();
		}
		
		/// <summary>
		/// Each queued frame is disposed, which releases its packets, before being dropped.
		/// </summary>
		private void ClearCompleteServerFrames()
		{
			while(completeServerFrames.Count > 0)
			{
				ServerFrame frame = completeServerFrames.Dequeue();
				frame.Dispose();
			}
			completeServerFrames.Clear();
		}
		
		private void ClearIncompleteServerFrame()
		{
			if (Instance.incompleteServerFrame != null)
				 Instance.incompleteServerFrame.Dispose();
			
			
			// A fresh frame is needed because FetchRPCs keeps adding to incompleteServerFrame
			// after reconnecting.
			Instance.incompleteServerFrame = new ServerFrame();
		}


		[RPCTarget(SpecialRPC.SystemPausedOnLogging)]
		public static void OnSystemPausedOnLogging(string messageHeader, string message, string stacktrace)
		{
			if (ProfilerClient.Instance != null)
				ProfilerClient.Instance.SetOnScreenLogEntry(messageHeader, message, stacktrace);
		}

		#endregion

		/// <summary>
		/// Holds the game-logic RPCs of one server update, split into lists by RPC ID. Handle plays
		/// the lists in a fixed order around NOMClient steps, and Dispose releases every packet it
		/// still holds.
		/// </summary>
		internal class ServerFrame : IDisposable
		{
			int serverFrameCount;
			float serverTime;

			NetworkShared.RpcPacket endOfFramePacket;

			List<NetworkShared.RpcPacket> rpcComponentCreatedList = new List<NetworkShared.RpcPacket>();
			List<NetworkShared.RpcPacket> rpcEntityDestroyedList = new List<NetworkShared.RpcPacket>();
			List<NetworkShared.RpcPacket> rpcSynchDataList = new List<NetworkShared.RpcPacket>();
			List<NetworkShared.RpcPacket> rpcSetNewOwner = new List<NetworkShared.RpcPacket>();
			List<NetworkShared.RpcPacket> rpcDefaultList = new List<NetworkShared.RpcPacket>();

			internal void SetEndOfFrame(NetworkShared.RpcPacket endOfFramePacket)
			{
				this.endOfFramePacket = endOfFramePacket;
			}
			
			#region IDisposable implementation
			/// <summary>
			/// Also runs after Handle, which has already cleared the lists, so it then mainly
			/// releases the end-of-frame packet.
			/// </summary>
			public void Dispose ()
			{
				endOfFramePacket.Dispose();
				
				ClearRpcList(rpcComponentCreatedList);
				ClearRpcList(rpcEntityDestroyedList);
				ClearRpcList(rpcSynchDataList);
				ClearRpcList(rpcSetNewOwner);
				ClearRpcList(rpcDefaultList);
			}

			void ClearRpcList(List<NetworkShared.RpcPacket> rpcs)
			{
				for(int i=0;i<rpcs.Count;i++)
					rpcs[i].Dispose();
				rpcs.Clear();
			}
			#endregion
			
			/// <summary>
			/// ID 257 goes to rpcComponentCreatedList, 258 to rpcEntityDestroyedList, 259 to
			/// rpcSynchDataList and 262 to rpcSetNewOwner; every other ID, including 255 and 256,
			/// goes to rpcDefaultList.
			/// </summary>
			internal void AddRpcPacket(NetworkShared.RpcPacket rpc)
			{
				if (rpc.RPC_ID == 257)
				{
					rpcComponentCreatedList.Add(rpc);
				}
				else if (rpc.RPC_ID == 258)
				{
					rpcEntityDestroyedList.Add(rpc);
				}
				else if (rpc.RPC_ID == 259) 
				{
					rpcSynchDataList.Add(rpc);
				}
				else if(rpc.RPC_ID == 262)
				{
					rpcSetNewOwner.Add(rpc);
				}
				else
				{
					rpcDefaultList.Add(rpc);
				}
			}

			/// <summary>
			/// Each packet is disposed in finally even if its handler throws; the list is only
			/// cleared after all handlers succeed.
			/// </summary>
			void Handle(NetworkShared netShared, List<NetworkShared.RpcPacket> list) 
			{
				for (int index = 0; index < list.Count; index++)
				{
					var rpc = list[index];
					try
					{	
						ProfilerShared.Start(ProfilerType.ClientHandleRPC, "Deserialize RPC");
						rpc.Deserialize(RemotesClient.GetRpcTargetInfo(rpc.RPC_ID));
						ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "Deserialize RPC");
						
						ProfilerShared.Start(ProfilerType.ClientHandleRPC, rpc.RpcTargetInfo.Name);
						if (rpc.RPC_ID != 259 || rpc.RPC_ID == 128)
							LoggingBase<UnityEngine.Object>.RpcDebug(rpc);
						rpc.Handle();
						ProfilerShared.Stop(ProfilerType.ClientHandleRPC, rpc.RpcTargetInfo.Name);
					}
					finally
					{
						rpc.Dispose();
					}
				}
				
				list.Clear();
			}

			/// <summary>
			/// Runs the end-of-frame packet first, then created and synch lists, the NOMClient
			/// reference and callback steps, new owners, then default RPCs, and destroyed-entity
			/// RPCs last, after every other list in the same frame.
			/// </summary>
			public void Handle(NetworkShared netShared)
			{
				Assert(endOfFramePacket.NotNull);
				if (endOfFramePacket.NotNull)
				{
					endOfFramePacket.Deserialize(RemotesClient.GetRpcTargetInfo(endOfFramePacket.RPC_ID));
					endOfFramePacket.Handle();
				}
				
				Handle(netShared, rpcComponentCreatedList);
				Handle(netShared, rpcSynchDataList);
				ProfilerShared.Start(ProfilerType.ClientHandleRPC, "SynchNewEntityReferences");
				// Called only after both created and synch lists are handled, and before owner
				// changes are applied.
				NOMClient.Instance.SynchNewEntityReferences();
				ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "SynchNewEntityReferences");

				Handle(netShared, rpcSetNewOwner);
				ProfilerShared.Start(ProfilerType.ClientHandleRPC, "CallbackForNewEntityReferences");
				NOMClient.Instance.CallbackForNewEntityReferences();
				ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "CallbackForNewEntityReferences");

				ProfilerShared.Start(ProfilerType.ClientHandleRPC, "CallSynchItemCallbacks");
				NOMClient.Instance.CallSynchItemCallbacks();
				ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "CallSynchItemCallbacks");

				NOMClient.Instance.UpdatePendingSynchFroms();
				ProfilerShared.Start(ProfilerType.ClientHandleRPC, "CallOnAfterPropertySynch");
				NOMClient.Instance.CallOnAfterPropertySynch();
				ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "CallOnAfterPropertySynch");

				Handle(netShared, rpcDefaultList);
				Handle(netShared, rpcEntityDestroyedList);
			}
		}
	}
}
