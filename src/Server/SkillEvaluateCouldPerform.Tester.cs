using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Combines the could-perform components of a skill by a persisted tree of testers.
    /// </summary>
    public partial class SkillEvaluateCouldPerform : IComponent, IComponentCreationCallback, IValidatableObject
    {
        /// <summary>
        /// A node of the evaluation tree: And, Or, Single or Remaining.
        /// </summary>
        public abstract class Tester
        {
        }
    }
}
