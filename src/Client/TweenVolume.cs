/*
 * Fades an AudioSource's volume linearly from one value to another over a duration, as a component
 * that Begin adds and that removes itself when done. Begin sets up the tween. EvilUpdate applies
 * the start delay on its first call, then advances a 0-to-1 factor each frame and sets the volume
 * through Sample.
 */
using System.Linq;
using UnityEngine;

namespace Seltalia.Client
{
    public class TweenVolume : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        public float Volume
        {
            get
            {
                if (source != null)
                {
                    return source.volume;
                }
                return 0f;
            }
            set
            {
                if (source != null)
                {
                    source.volume = value;
                }
            }
        }

        private AudioSource source;

        public float delay = 0;
        public float duration = 1f;
        public float from = 1f;
        public float to = 1f;

        private bool started;
        private float startTime;
        private float factor;
        private float amountPerDelta = 1f;

        public static TweenVolume Begin(AudioSource source, float duration, float from, float to)
        {

            var tweener = source.gameObject.AddComponent<TweenVolume>();
            tweener.source = source;
            tweener.started = false;
            tweener.duration = duration;
            tweener.factor = 0f;
            // Rate of factor per second: a duration of 2 gives 0.5, so a fade from 1 to 0 is at
            // volume 0.5 after one second.
            tweener.amountPerDelta = Mathf.Abs((duration > 0f) ? 1f / duration : 1000f);
            tweener.from = from;
            tweener.to = to;

            // A zero or negative duration applies the end volume at once and schedules the
            // component for destruction.
            if (duration <= 0f)
            {
                tweener.Sample(1f);
                Destroy(tweener);
            }

            return tweener;
        }

        protected override void EvilStart()
        {
            base.EvilStart();
            EvilUpdate();
        }

        public void Sample(float factor)
        {
            // Clamping makes the final step land exactly on the end volume even when factor
            // overshoots 1.
            Volume = Mathf.Lerp(from, to, Mathf.Clamp01(factor));
        }

        public void EvilUpdate()
        {
            if (!started)
            {
                started = true;
                // The delay counts from the first update, not from Begin.
                startTime = Time.time + delay;
            }

            if (Time.time < startTime)
            {
                return;
            }

            factor += amountPerDelta * Time.deltaTime;
            Sample(factor);
            
            // Ends after the step that pushed factor past 1, which Sample has already clamped to
            // the end volume.
            if (factor > 1f || factor < 0f)
            {
                Destroy(this);
            }
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get
            {
                return _Debug_Updater;
            }
            set
            {
                _Debug_Updater = value;
            }
        }
    }
}
