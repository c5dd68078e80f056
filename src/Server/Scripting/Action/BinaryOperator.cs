/*
 * Arithmetic operators for script actions, stored in a single byte.
 */
namespace Seltalia.Server.Scripting.Action{

public enum BinaryOperator : byte{
    plus,
    minus,
    times,
    dividedBy
}
}
