/*
 * Deprecated action that raises a named event on an animated object. A null object fails the
 * activity, while an invalid one is skipped without any message.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Obsolete]
    [Hidden] // hides the deprecated script-action in the editor script-entries
    [Category("Deprecated")]
    public class RaiseAnimationEvent : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        EnvAnimationServer animatedObject;

        [Persist, Constant, NoAllowNull]
        string eventName;

        public override void Perform(ScriptActivity parent)
        {
            if (animatedObject == null)
            {
                parent.Fail("animatedObject is null");
                return;
            }

            // An object that is no longer valid is skipped silently rather than failing the
            // activity.
            if (!animatedObject.IsValid()) return;

            animatedObject.RaiseEvent(eventName);
        }
    }
}
