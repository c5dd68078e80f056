namespace Seltalia.Shared {
    /// <summary>
    /// Stored in a database, so values must never change.
    /// </summary>
    public enum PlayerFaction : byte{
        // NEVER change these values! Order is database relevant!
        Horde, 
        Demon,
        Hero,
        Any,
        Random,
        Undead,
        // Names used by callers; aliases of the values above.
        None = Any,
        NeutralAI = Any,
        FactionGood = Hero,
        Evil = Horde,
        Horde7 = Undead,
    }
}
