/*
 * Marker component: when it is present, SkillTargetUnitBase does not reject dead targets.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillTargetsDeadOrAliveUnits : SkillComponent
    {
    }
}
