/*
 * Up to seven numbered alliances, with None as value 0.
 */
namespace Seltalia.Shared {
    public enum AllianceEn
    {
        None,
        Alliance1,
        Alliance2,
        Alliance3,
        Alliance4,
        Alliance5,
        Alliance6,
        Alliance7
    }
}
