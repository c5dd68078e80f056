namespace Seltalia.Shared{
    /// <summary>
    /// Indented entries are parts of ServerMainLoop; Count must stay last because it gives the
    /// number of types.
    /// </summary>
    public enum ProfilerType
    {
        ServerMainLoop = 0, // complete main loop
            ServerGameLogic = 1,    // server UpdateGameLogic only
            ServerHandleRPC = 2,
            ClientHandleRPC = 3,
            ServerSynch = 4,
            ServerTraffic = 5,
            ClientTraffic = 6,
            
        AsyncTime = 7, // Time spent in async threads at application level
        
        BootServer = 8,
        SaveGame = 9,
        ManualTime = 10,

        Count,
    }
}
