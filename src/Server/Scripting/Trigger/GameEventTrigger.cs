/*
 * Fires its script, with no triggering values, when the owner's game event manager raises the one
 * game event type this trigger is set to. The manager is fetched again at DeInit so the handler
 * can be unregistered.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Common")]
    public class GameEventTrigger : ScriptTrigger
    {
        [Persist, Constant]
        GameEventType gameEvent;
        [Persist, Constant]
        OwnerEn owner = OwnerEn.SinglePlayer;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            var gm = GameEventManager.GetInstance(owner, true);
            if (gm != null)
            {
                gm.GameEvent.Register(OnGameEvent);
            }
        }

        public override void DeInit()
        {
            var gm = GameEventManager.GetInstance(owner, true);
            if (gm != null)
            {
                gm.GameEvent.Unregister(OnGameEvent);
            }
            base.DeInit();
        }

        void OnGameEvent(GameEventType gameEvent)
        {
            // The parameter shadows the field, so this.gameEvent is the configured type and
            // gameEvent is the raised one.
            if (gameEvent == this.gameEvent)
                DoTrigger();
        }
    }
}
