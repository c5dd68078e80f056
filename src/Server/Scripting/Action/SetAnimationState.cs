/*
 * Sets an animated object to a fixed integer state. A null object fails the activity, while an
 * invalid one is skipped without any message.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Common")]
    public class SetAnimationState : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        EnvAnimationServer animatedObject;

        [Persist, Constant]
        int state;

        public override void Perform(ScriptActivity parent)
        {
            if (animatedObject == null)
            {
                parent.Fail("animatedObject is null");
                return;
            }

            if (!animatedObject.IsValid()) return;

            animatedObject.SetState(state);
        }
    }
}
