/*
 * Mirrors a persisted animation state to REnvAnimation, so a reloaded entity restores it in
 * OnEndCreate. Events are passed through without being stored.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class EnvAnimationServer : IComponent, IComponentCreationCallback
    {
        [Persist]
        private int state;

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            REnvAnimation.SetServerState(this, state);
        }

        public void RaiseEvent(string eventName)
        {
            REnvAnimation.RaiseEvent(this, eventName);
        }

        /// <summary>
        /// The value is stored before it is pushed, so the persisted state matches what was last
        /// sent.
        /// </summary>
        public void SetState(int state)
        {
            this.state = state;
            REnvAnimation.SetServerState(this, state);
        }
    }
}
