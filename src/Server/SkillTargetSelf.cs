using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Signals that the skill only targets self.
    /// </summary>
    public class SkillTargetSelf : SkillTargetUnitBase, IComponentSynch
    {
    }
}
