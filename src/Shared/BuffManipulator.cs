/*
 * How a buff is applied to a value, from adding to setting or toggling.
 */
namespace Seltalia.Shared{
    public enum BuffManipulator
    {
        Add,
        Percent,
        Multiply,
        AddPercent,
        Set,
        Toggle
    }
}
