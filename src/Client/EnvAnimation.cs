/*
 * Drives an environment animation through a PlayMaker FSM: on start it may send a configured
 * event, and RPC targets forward events or set the FSM's int variable named state. Instantiated
 * asset links get automatic playback switched off, and outside play mode AdvanceAnimation steps
 * the clip by hand from real elapsed time, resolving the wrap mode itself.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    public class EnvAnimation : ScriptableObjectContainerBehaviour, IAssetLinkCallbacks
    {
        /// <summary>
        /// Sent to the FSM in EvilStart; null or empty sends nothing.
        /// </summary>
        public string onStartFsmEvent;
        public EnvAnimationStateSet stateSet;

        /// <summary>
        /// Real time of the last manual step, used only outside play mode.
        /// </summary>
        private float lastUpdateTime;

        void IAssetLinkCallbacks.OnAssetLinkCreated(AssetLink owner, GameObject instance)
        {
            // Animation is accessed manually?
            if (instance.GetComponent<Animation>() != null) instance.GetComponent<Animation>().playAutomatically = false;
        }

        /// <summary>
        /// Destroys any previous set before creating the new one, so only one is kept.
        /// </summary>
        public void CreateStateSet()
        {
            if (stateSet != null) DestroyScriptableObject(stateSet);

            stateSet = this.CreateScriptableObject<EnvAnimationStateSet>();
            stateSet.name = "StateSet";
        }

        protected override void EvilStart()
        {
            base.EvilStart();
            if (!String.IsNullOrEmpty(onStartFsmEvent))
            {
                var fsmComponent = GetComponent<PlayMakerFSM>();
                fsmComponent.SendEvent(onStartFsmEvent);
            }
        }

        /// <summary>
        /// Returns true when the manual step reports an end, either because the state is disabled
        /// or the clip reached its end under Once or ClampForever; in play mode it does nothing and
        /// returns false. Negative deltas are clamped to zero.
        /// </summary>
        private bool AdvanceAnimation()
        {
            bool finished = false;
            if (!UnityEditor.EditorApplication.isPlaying)
            {
                // HACK this works around a Unity bug where Animation.Sample() does not
                // do any wrapping when the animation time is greater than the clip length.
                float deltaTime = MathEx.Max(0, Time.realtimeSinceStartup - lastUpdateTime);
                lastUpdateTime = Time.realtimeSinceStartup;

                finished = !ManualAdvanceAnimation(deltaTime);
            }

            return (finished);
        }

        private bool ManualAdvanceAnimation(float deltaTime)
        {
            AnimationState state = GetComponent<Animation>()[GetComponent<Animation>().clip.name];

            if (!state.enabled)
            {
                return false;
            }

            bool looping = true;
            // With time 1.2, speed 1, delta 0.5 and length 1, the normalized time is 1.7; Loop
            // keeps the fraction 0.7, while Once and ClampForever clamp to 1 and return false.
            float newtime = state.time + deltaTime * state.speed;
            float newnormtime = newtime / GetComponent<Animation>().clip.length;

            if (newnormtime >= 1.0f)
            {
                WrapMode wm = GetWrapMode(state);
                switch (wm)
                {
                    case WrapMode.Once:
                    case WrapMode.ClampForever:
                        newnormtime = 1.0f;
                        looping = false;
                        break;
                    case WrapMode.Loop:
                        newnormtime = newnormtime - (int) newnormtime;
                        break;
                    case WrapMode.PingPong:
                        throw new NotSupportedException(); // Don't use that one for the env asset buttons.
                }
            }

            state.normalizedTime = newnormtime;

            return (looping);
        }

        /// <summary>
        /// Resolves the effective mode from the state, then the clip, then the component, falling
        /// back to Once when all are Default.
        /// </summary>
        private WrapMode GetWrapMode(AnimationState state)
        {
            if (state.wrapMode != WrapMode.Default) return (state.wrapMode);

            if (state.clip.wrapMode != WrapMode.Default) return (state.clip.wrapMode);

            if (GetComponent<Animation>().wrapMode != WrapMode.Default) return (GetComponent<Animation>().wrapMode);

            return (WrapMode.Once);
        }

        /// <summary>
        /// Forwards a remotely raised event name to the FSM.
        /// </summary>
        [RPCTarget]
        private void RaiseEvent(string eventName)
        {
            var fsmComponent = GetComponent<PlayMakerFSM>();
            fsmComponent.SendEvent(eventName);
        }

        /// <summary>
        /// Writes the server state into the FSM's int variable state; warns when the FSM has none.
        /// </summary>
        [RPCTarget]
        private void SetServerState(int state)
        {
            var fsmComponent = GetComponent<PlayMakerFSM>();
            var stateVar = fsmComponent.FsmVariables.FindFsmInt("state");
            if (stateVar != null)
            {
                stateVar.Value = state;
                return;
            }
            Warn(this, "No 'state' variable in PlayMaker script");
        }
    }
}
