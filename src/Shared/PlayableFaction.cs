/*
 * Playable factions; values 0, 1 and 5 match PlayerFaction's Horde, Demon, Undead.
 */
namespace Seltalia.Shared {
    public enum PlayableFaction : byte
    {
        Horde,
        Demon,
        Undead = 5
    }
}
