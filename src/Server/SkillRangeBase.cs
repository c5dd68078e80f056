/*
 * Common base for a skill's range components, marked [Once].
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    [Once]
    public abstract class SkillRangeBase : SkillComponent
    {
    }
}
