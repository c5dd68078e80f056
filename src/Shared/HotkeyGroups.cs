/*
 * Hotkey groups in one byte: general, then build and skill groups per faction.
 */
namespace Seltalia.Shared {
    public enum HotkeyGroups : byte
    {
        General, 
        HordeBuild,
        HordeSkills,
        DemonBuild,
        DemonSkills,
        UndeadBuild, // 5
        UndeadSkills // 6
    }
}
