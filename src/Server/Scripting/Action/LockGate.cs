/*
 * Sets a gate's lock state; if the gate is null or not valid, the activity fails instead.
 */
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    public class LockGate : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        Gate gate;

        [Persist]
        LockedEn locked;

        public override void Perform(ScriptActivity parent)
        {
            if (gate == null || !gate.IsValid())
            {
                parent.Fail("LockGate called, but gate '{0}' unset or invalid.", gate);
                return;
            }

            gate.Locked = locked;
        }
    }
}
