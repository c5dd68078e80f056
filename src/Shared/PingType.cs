namespace Seltalia.Shared{
    /// <summary>
    /// Ping kinds in one byte, from quests to treasure hunts.
    /// </summary>
    public enum PingType : byte
    {
        Quest,
        RoomDiscovered,
        EnemyTileDig,
        Danger,
        TreasureHunt,
    }
}
