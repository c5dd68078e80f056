/*
 * Reserved RPC ids as a ushort: system and lobby ids stay at or below LastSystemRPC (255), engine
 * ids at or below LastReservedSpecialRPC (511), and game RPCs use 4096 to 8191 server to client
 * and 8192 to 12287 client to server.
 */
namespace Seltalia.Shared{
public enum SpecialRPC : ushort
{    
    NeverUseThis = 0,

    /// <summary>
    /// Lobby ids here run 64 to 73; a second lobby block starts at 160.
    /// </summary>
    LobbyMovePlayer = 64,
    LobbySetFaction = 65,
    LobbyScanAvailableScenes = 66,
    LobbySetScene = 67,
    LobbySetGameSettings = 68,
    LobbyStartLevel = 69,
    LobbyKickPlayer = 70,
    LobbySetReadyInLobby = 71,
    LobbySetColorIndex = 72,
	LobbyIngameChatServer = 73,   
    
    SystemBootServer = 80,
    SystemBootServerMap = 81,
    SystemBootServerSaveGame = 82,
    SystemPlayerHasLoadedMap = 83,
    SystemForceStartGame = 84,
    SystemDoSaveGame = 85,
    SystemDeleteSaveGame = 86,
    SystemReloadConfig = 87,
    SystemStartGame = 88,
    /// <summary>
    /// Values jump between groups, for example 88 to 96 to 112; the ids in each gap are not
    /// assigned here.
    /// </summary>
    SystemShutdownServer = 96,
    SystemSetSpeed = 112,
    SystemDoOneServerStep = 113,

    ProfilerAddCounterItem = 128,

    LoggingRPC = 144,
    
    DebugConsoleServerExecute = 154,
    DebugConsoleServerCompletions = 155,
    
    // von Client senden
    LobbySetPlayerOwner = 160,
    LobbySetPlayerFaction = 161,
    LobbyOnAvailableScenesChanged = 162,
    LobbyOnSceneChanged = 163,
    LobbyOnGameSettingsChanged = 164,
    LobbyOnPlayerSlotsChanged = 165,
    LobbySetSessionId = 166,
    LobbyOnKicked = 167,
    /// <summary>
    /// LobbyOnStartLevel jumps to 176, leaving 168 to 175 unassigned.
    /// </summary>
    LobbyOnStartLevel = 176,
    LobbyPlayerColorUsed = 177,

	LoadingOnServerBootingStarted = 178,
    LoadingOnServerBootingFinished = 179,
    LoadingOnServerBootingError = 180,
    LoadingOldMultiplayerLoad = 181,

    LobbyIngameChatClient = 182,   
		    
    SystemOnServerShutdownStarted = 192,
    SystemOnServerShutdownFinished = 193,
    SystemOnGameServerStarted = 194,
    SystemOnServerSpeedChanged = 195,
    SystemOnSavingGameStarted = 196,
    SystemOnSavingGameFinished = 197,
    SystemUserWon = 198,
    SystemUserLost = 199,
    SystemOnPlayerDisconnected = 200,
    SystemOnServerIsFull = 201,
    SystemOnServerAlreadyStarted = 202,
    
    // Server
    SystemPausedOnLogging = 208,
    SystemStillBooting = 209,
    
    DebugConsoleServerReply = 224,
    DebugConsoleServerCompletionsReply = 225,
    
    ReportEvilInterest = 240,
    ReportCouldPerform = 241,
    
    /// <summary>
    /// LastSystemRPC is 255, the largest value a byte can hold.
    /// </summary>
    LastSystemRPC = 255,

    /// <summary>
    /// Ids 257 to 262 sit above LastSystemRPC but below LastReservedSpecialRPC (511).
    /// </summary>
    ComponentCreated = 257,
    EntityDestroyed = 258,
    SynchData = 259,
    EndOfServerFrame = 260,
    ServerInitialized = 261,
    SetNewOwner = 262,
    LastReservedSpecialRPC = 511,
    
    /// <summary>
    /// Each game range spans 4096 ids: 4096 to 8191 holds 4096 values, and so does 8192 to 12287.
    /// </summary>
    FirstGameServerToClientRPC = 4096,
    LastGameServerToClientRPC = 8191,
    FirstGameClientToServerRPC = 8192,
    LastGameClientToServerRPC = 12287,
}

}
