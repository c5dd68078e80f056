/*
 * Game difficulty levels, numbered upward from Normal at 0.
 */
using Seltalia.Shared;

namespace Seltalia.Shared
{
    public enum Difficulty : int
    {
     Normal = 0,
     Hard,
     VeryHard,
     Impossible
    }
}
