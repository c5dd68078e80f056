/*
 * Overrides the base death handling while a global script bool is true. In that case the death
 * counts as outside and the configured shrine is used. When the bool is false, both fall back to
 * NeedsHealingWhenKilled.
 */
using System;
using Seltalia.Server.Scripting;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Resurrects this entity on the specified shrine, _per_ brain
    /// </summary>
    public class ResurrectOnSpecificShrine : NeedsHealingWhenKilled
    {
		#region Persist

        [GlobalScriptVariable(Type = typeof(bool)), Persist]
        private string activeVariable;

        [Persist]
        private EvilShrine shrine;

		#endregion

        protected override bool DiedOutside()
        {
            if (IsActive())
                return true;

            return base.DiedOutside();
        }

        bool IsActive()
        {
            // Read afresh on every call, so the script can switch it at any time.
            return World.Cmp<ScriptManager>().GetValue<bool>(activeVariable);
        }

        protected override EvilShrine GetShrine()
        {
            if (IsActive())
                return shrine;

            return base.GetShrine();
        }
    }
}
