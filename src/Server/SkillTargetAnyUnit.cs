/*
 * Targets any unit and adds nothing to its base class checks.
 */
namespace Seltalia.Server
{
    public class SkillTargetAnyUnit : SkillTargetUnitBase
    {
    }
}
