/*
 * Buff kinds; Auto is 0, so default(BuffType) is Auto.
 */
namespace Seltalia.Shared{
    public enum BuffType
    {
        Auto,
        Generic,
        Heroic,
        Motivated,
        Hidden
    }
}
