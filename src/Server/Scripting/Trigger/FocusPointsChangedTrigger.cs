/*
 * Fires its script with the current focus points each time the owner's impersonate manager reports
 * a change. The manager is looked up again in DeInit and in the handler rather than stored.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Common")]
    public class FocusPointsChangedTrigger : ScriptTrigger
    {
        /// <summary>
        /// Defaults to the single player, so an unset trigger watches that player's focus points.
        /// </summary>
        [Persist, Constant]
        OwnerEn owner = OwnerEn.SinglePlayer;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            var im = ImpersonateManager.GetInstance(owner, true);
            if (im != null)
                im.FocusPointsChanged.Register(OnFocusPointsChanged);
        }

        public override void DeInit()
        {
            var im = ImpersonateManager.GetInstance(owner, true);
            if (im.IsValid())
                im.FocusPointsChanged.Unregister(OnFocusPointsChanged);
            base.DeInit();
        }

        private void OnFocusPointsChanged()
        {
            var im = ImpersonateManager.GetInstance(owner, true);
            // The event carries no value, so the handler reads the current points back from the
            // manager.
            if (im != null)
            {
                TriggeringResourceValue triggeringResourceValue = new TriggeringResourceValue(im.FocusPoints);
                DoTrigger(triggeringResourceValue);
            }
        }
    }
}
