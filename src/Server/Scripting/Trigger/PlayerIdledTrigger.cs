/*
 * Fires its script when the owner's idle manager reports an idle time above the configured seconds
 * and the player's has-done-anything flag fits the chosen Idle mode. When no manager exists for
 * the owner, Init only logs a warning and registers nothing.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Player")]
    public class PlayerIdledTrigger : ScriptTrigger
    {
        /// <summary>
        /// DontCare ignores the flag. Yes requires that the player has done something, and No
        /// requires that the player has done nothing.
        /// </summary>
        public enum Idle : byte
        {
            DontCare,
            Yes,
            No
        }

        [Persist, Constant]
        OwnerEn owner;

        [Persist, Constant]
        Idle hasDoneAnything;

        [Persist, Constant]
        float secondsIdle;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            IdleManager idleManager = IdleManager.GetInstance(owner, true);
            if (idleManager != null)
                idleManager.PlayerIdled.Register(PlayerIdled);
            else
                Context.Warn("Invalid player! Check owner of PlayerIdleTrigger");
        }

        public override void DeInit()
        {
            IdleManager idleManager = IdleManager.GetInstance(owner, true);
            if (idleManager != null)
                idleManager.PlayerIdled.Unregister(PlayerIdled);
            base.DeInit();
        }

        public void PlayerIdled(float playerSecondsIdle, bool playerHasDoneAnything)
        {
            // The comparison is strictly greater. With secondsIdle 30, a report of 30 does not
            // fire but a report of 30.5 does.
            if (playerSecondsIdle > secondsIdle)
            {
                switch (hasDoneAnything)
                {
                    case Idle.DontCare:
                        DoTrigger();
                        break;
                    case Idle.Yes:
                        if (playerHasDoneAnything)
                            DoTrigger();
                        break;
                    case Idle.No:
                        if (playerHasDoneAnything == false)
                            DoTrigger();
                        break;
                }
            }
        }
    }
}
