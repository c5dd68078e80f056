/*
 * Comparison operators for script conditions, stored in a single byte.
 */
namespace Seltalia.Server.Scripting.Condition{
    public enum CompareOperator : byte
    {
        equal,
        notEqual,
        less,
        lessEqual,
        greater,
        greaterEqual
    }
}
