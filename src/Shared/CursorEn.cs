/*
 * Mouse cursor shapes; Cast and Uncast both alias Skill and share its value.
 */
namespace Seltalia.Shared {
    public enum CursorEn
    {
        Default,
        Attack,
        Treasure,
        Teleport,
        Spell,
        Skill,
        NoCursor, 
        Move,
        Cast = Skill,
        Uncast = Skill,
    }
}
