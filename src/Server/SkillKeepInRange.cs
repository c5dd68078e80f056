/*
 * Once the effect starts, reruns Skill.OnPreparing on the skill's thought every 0.5, quietly.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillKeepInRange : SkillComponent
    {
        public override void OnStartEffect()
        {
            Skill.Thought.Every(0.5f).Do(MoveThereIfTooFar).Quiet();
        }

        private BrainInstruction MoveThereIfTooFar()
        {
            return Skill.OnPreparing();
        }
    }
}
