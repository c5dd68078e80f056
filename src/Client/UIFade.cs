/*
 * Slides a UI element at a constant speed between an off-screen position and its authored
 * position. On enable it records the authored anchored position once, jumps the element off-screen
 * and fades it in unless cinematic mode is on. FadeIn, FadeOut and CancelFade then choose the
 * target. The doFade setter switches update registration, so EvilUpdate steps the position only
 * while a fade is running and stops on arrival. Enabled instances are listed in All.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
    public class UIFade : EvilBehaviour, IEvilUpdate
    {
        public Vector2 outsideScreen;
        /// <summary>
        /// Captured from the anchored position the first time the element is enabled and never
        /// again, so later enables reuse it.
        /// </summary>
        private Vector2 insideScreen;
        private float fadeSpeed;
        public float fadeTime = 0.5f;
        private bool fadeIn;
        bool initialized = false;
        private bool _doFade;
        public static List<UIFade> All = new List<UIFade>();

        public static event System.Action OnFadeOut;

        void IEvilUpdate.EvilUpdate()
        {
            Vector2 target = fadeIn ? insideScreen : outsideScreen;
            RectTransform rt = GetComponent<RectTransform>();
            Vector2 pos = rt.anchoredPosition;
            // MoveTowards steps each axis toward the target and stops on it, in either direction.
            pos.x = Mathf.MoveTowards(pos.x, target.x, fadeSpeed * Time.deltaTime);
            pos.y = Mathf.MoveTowards(pos.y, target.y, fadeSpeed * Time.deltaTime);

            rt.anchoredPosition = pos;

            if (pos == target)
            {
                // Reaching the target ends the fade, which unregisters the update.
                doFade = false;
            }
        }

        public Vector2 InsideScreen
        {
            get { return insideScreen; }
        }

        public bool doFade
        {
            get { return _doFade; }
            private set
            {
                _doFade = value;
                if (_doFade) {
                    RegisterUpdate();
                } else {
                    UnregisterUpdate();
                }
            }
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            // Drops any update registration before deciding whether to fade in again.
            UnregisterUpdate();

            RectTransform rt = GetComponent<RectTransform>();
            if (!initialized)
            {
                insideScreen = rt.anchoredPosition;
                initialized = true;
            }
            rt.anchoredPosition = outsideScreen;
            // Speed in units per second: from (0, -200) to (0, 0) with fadeTime 0.5 gives 400. A
            // fadeTime of zero or less falls back to 100.
            fadeSpeed = fadeTime > 0 ? (Vector2.Distance(outsideScreen, insideScreen) / fadeTime) : 100;

            
            if (!CinematicManagerClient.IsCinematicModeEnabled())
            {
                FadeIn();
            }

            All.Add(this);
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();
            All.Remove(this);

        }

        public void FadeIn()
        {
            fadeIn = true;
            doFade = true;
        }

        public void FadeIn(float time)
        {
            fadeIn = true;
            doFade = true;
            fadeTime = time;
            fadeSpeed = fadeTime > 0 ? (Vector2.Distance(outsideScreen, insideScreen) / fadeTime) : 100;
        }

        public void FadeOut()
        {
            fadeIn = false;
            doFade = true;
            // The static event fires when any instance fades out, not just this one.
            if (OnFadeOut != null)
            {
                OnFadeOut();
            }
        }

        public void FadeOut(float time)
        {
            fadeIn = false;
            doFade = true;
            fadeTime = time;
            fadeSpeed = fadeTime > 0 ? (Vector2.Distance(outsideScreen, insideScreen) / fadeTime) : 100;
            if (OnFadeOut != null)
            {
                OnFadeOut();
            }
        }

        public void CancelFade()
        {
            // Snaps straight to the end point of the current direction instead of waiting for the
            // steps.
            Vector2 target = fadeIn ? insideScreen : outsideScreen;
            RectTransform rt = GetComponent<RectTransform>();
            rt.anchoredPosition = target;
            doFade = false;
        }
    }
}
