/*
 * Effect stage handler that ignores every skill event it receives.
 */
using Seltalia.Shared;

namespace Seltalia.Client
{
    class SkillPlayerRecallVisualization : EffectStageHandler
    {
        public override void OnEvent(SkillEvent ev)
        {
        }
    }
}
