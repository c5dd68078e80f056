/*
 * Drives the client's cinematic presentation: a full-screen black fade, a white flash, letterbox
 * bars, GUI fades, and entering and leaving cinematic mode. A single instance registers itself in
 * OnEnable. The static entry points, several marked as RPC targets, forward to it and do nothing
 * when none is registered. Screen fade and flash each run as one restartable coroutine over the
 * fullScreen image, while Update animates the bars from a signed speed. EnableCinematicMode and
 * DisableCinematicMode switch UI, hand, fog of war and music settings in opposite directions and
 * flip cinematicModeEnabled.
 */
using System.Collections;
using System.Collections.Generic;

using Seltalia.Evil;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class CinematicManagerClient : MonoBehaviour
    {
        /// <summary>
        /// Full height, in UI units, of each letterbox bar when shown; Update clamps the bars
        /// between 0 and this value.
        /// </summary>
        private const float CinematicBorderWidth = 110f;

        private static CinematicManagerClient instance = null;
        public static CinematicManagerClient Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Invoked near the end of DisableCinematicMode, after the mode flag has been cleared.
        /// </summary>
        public static System.Action OnCinematicModeDisabled = null;


        public static bool IsCinematicModeEnabled()
        {
            return (instance != null) && instance.cinematicModeEnabled;
        }

        public Image blackBorderBottom;
        public Image blackBorderTop;
        public Image fullScreen;
        public AnimationCurve fadeIn;
        public float fadeInLength;
        public AnimationCurve flashBang;
        public float flashBangLength = 2.7f;
        float fadeTime;
        float flashBangTime;
        /// <summary>
        /// Signed growth rate of the bars per unscaled second: positive grows, negative shrinks,
        /// zero means no animation.
        /// </summary>
        float borderFadeSpeed;
        Coroutine screenFadeCoro;
        Coroutine flashBangCoro;

        bool cinematicModeEnabled;

        RingMenuPanel ringMenuPanel;

        void OnEnable()
        {
            LoggingBase<UnityEngine.Object>.Assert(instance == null);
            instance = this;
            // If the component is re-enabled while still in cinematic mode, the GUI is faded out
            // again.
            if (cinematicModeEnabled) GuiFadeOut(1);

            // Remembers the most recently activated ring menu so that entering cinematic mode can
            // close it.
            RingMenuPanel.OnRingMenuActivated += RingMenuActivated;
        }

        void OnDisable()
        {
            LoggingBase<UnityEngine.Object>.Assert(instance == this);
            instance = null;

            RingMenuPanel.OnRingMenuActivated -= RingMenuActivated;
        }

        void RingMenuActivated(RingMenuPanel panel)
        {
            ringMenuPanel = panel;
        }

        void Start()
        {
            
            // Starts fully black with the bars collapsed and the GUI hidden, then fades the screen
            // and GUI in over four seconds.
            ScreenFadeOut(0);
            BorderFadeOut(0);
            GuiFadeOut(0);            
            ScreenFadeIn(4);
            GuiFadeIn(4);
        }
    
        bool UserRequestsCancel
        {
            get
            {
                return cancelAllCinematics;
            }
        }

        /// <summary>
        /// Stops dialogs, snaps to black, notifies the cinematics manager and fades back in over
        /// two seconds; does nothing outside cinematic mode.
        /// </summary>
        public static void CancelCinematic()
        {
            if (instance == null) return;
            if (instance.cinematicModeEnabled)
            {
                Dialogs.Stop();
                ScreenFadeOut(0);
                RCinematicsManager.UserCanceledCinematics();
                ScreenFadeIn(2.0f);
            }
        }
        void Update()
        {
            // Runs on every frame in which cinematic mode and the debug cancel flag are both set.
            if (cinematicModeEnabled && UserRequestsCancel)
            {
                Dialogs.Stop();
                ScreenFadeOut(0);
                RCinematicsManager.UserCanceledCinematics();
                ScreenFadeIn(2.0f);
            }

            if(borderFadeSpeed!=0 && blackBorderTop != null && blackBorderBottom != null){
                Vector2 newSize = blackBorderTop.rectTransform.sizeDelta;
                // Unscaled time keeps the bars moving regardless of the game's time scale; at
                // speed 110 and 60 fps this adds about 1.83 per frame.
                newSize.y += Time.unscaledDeltaTime * borderFadeSpeed;
                if(newSize.y > CinematicBorderWidth){
                    newSize.y = CinematicBorderWidth;
                    borderFadeSpeed = 0f;
                }else if (newSize.y < 0){
                    newSize.y = 0f;
                    borderFadeSpeed = 0f;
                }
                blackBorderTop.rectTransform.sizeDelta = newSize;
                blackBorderBottom.rectTransform.sizeDelta = newSize;
            }
        }

        void BorderFadeInOut(float duration, float targetScale){
            // Bars are only animated in play mode.
            if(!Application.isPlaying) {
                return;
            }
            // A zero duration snaps both bars to targetScale and stops any running animation.
            if(duration == 0){
                borderFadeSpeed = 0;
                Vector2 newSize = new Vector2(blackBorderTop.rectTransform.sizeDelta.x, targetScale);
                blackBorderTop.rectTransform.sizeDelta = newSize;
                blackBorderBottom.rectTransform.sizeDelta = newSize;
            }else{
                // BorderFadeOut passes a negative duration, so BorderFadeOut(1) gives -110 per
                // second and the bars shrink to 0 in one second.
                borderFadeSpeed = CinematicBorderWidth / duration;
            }
        }

        /// <summary>
        /// Debug switch read by UserRequestsCancel; the static property reads and writes it on the
        /// current instance only.
        /// </summary>
        bool cancelAllCinematics = false;
        public static bool Debug_CancelAllCinematics
        {
            get
            {
                return (instance == null) ? false : instance.cancelAllCinematics;
            }
            set
            {
                if (instance == null)
                    return;
                instance.cancelAllCinematics = value;
            }
        }

        // ---- Big hammer ----

        [RPCTarget]
        public static void ScreenFadeIn(float duration = 1f)
        {
            // After the assert reports a missing instance, the call returns without effect.
            LoggingBase<UnityEngine.Object>.Assert(instance != null, "You cannot use CinematicManager before it is created");

            if (instance == null)
                return;
            instance.DoScreenFadeIn(duration);
        }

        [RPCTarget]
        public static void ScreenFadeOut(float duration = 1f)
        {
            LoggingBase<UnityEngine.Object>.Assert(instance != null, "You cannot use CinematicManager before it is created");

            if (instance == null)
                return;
            instance.DoScreenFadeOut(duration);
        }

        void DoScreenFadeIn(float duration)
        {
            if (screenFadeCoro != null)
            {
                StopCoroutine(screenFadeCoro);
            }
            fadeTime = 0;
            // fadeInLength is shared by fade in and fade out; each call overwrites it and restarts
            // the single fade coroutine.
            fadeInLength = duration;
            screenFadeCoro = StartCoroutine(ScreenFade(false));            
        }

        void DoScreenFadeOut(float duration)
        {
            if (screenFadeCoro != null)
            {
                StopCoroutine(screenFadeCoro);
            }
            fadeTime = 0;
            fadeInLength = duration;
            screenFadeCoro = StartCoroutine(ScreenFade(true));            
        }

        IEnumerator ScreenFade(bool forward)
        {
            while (fullScreen != null)
            {
                // A duration of 0 ends on the first pass with the final value, so ScreenFadeOut(0)
                // gives an instant black screen.
                if (fadeTime >= fadeInLength)
                {
                    fullScreen.color = new Color(0, 0, 0, fadeIn.Evaluate(forward ? 1 : 0));
                    break;
                }
                else
                {
                    // Fading out (forward) samples fadeIn at t/length rising; fading in samples it
                    // at 1 - t/length falling. The curve gives the black overlay's alpha, so a 4 s
                    // fade in is sampled at 0.75 after 1 s.
                    fullScreen.color = new Color(0, 0, 0, fadeIn.Evaluate(!forward ? 1f - fadeTime / fadeInLength : (float)fadeTime / (float)fadeInLength));
                    fadeTime += Time.unscaledDeltaTime;
                }
                // The loop condition is checked again after each frame, so the coroutine ends
                // early if fullScreen becomes null.
                yield return new WaitForEndOfFrame();
            }
            screenFadeCoro = null;
            yield break;
        }

        public static void GuiFadeIn(float duration=1f)
        {
            LoggingBase<UnityEngine.Object>.Assert(instance != null, "You cannot use CinematicManager before it is created");

            if (instance == null)
                return;
            // The GUI fade is delegated to EvilUI; the instance is only checked, not used.
            EvilUI.FadeIn(duration);
        }

        public static void GuiFadeOut(float duration=1f)
        {
            LoggingBase<UnityEngine.Object>.Assert(instance != null, "You cannot use CinematicManager before it is created");

            if (instance == null)
                return;
            EvilUI.FadeOut(duration);
        }

        public static void BorderFadeIn(float duration=1f)
        {
            LoggingBase<UnityEngine.Object>.Assert(instance != null, "You cannot use CinematicManager before it is created");

            if (instance == null)
                return;
            instance.BorderFadeInOut(duration, CinematicBorderWidth);
        }

        public static void BorderFadeOut(float duration=1f)
        {
            LoggingBase<UnityEngine.Object>.Assert(instance != null, "You cannot use CinematicManager before it is created");

            if (instance == null)
                return;
            // The negated duration becomes a negative border speed; a duration of 0 stays 0 and
            // snaps the bars closed.
            instance.BorderFadeInOut(-duration, 0);
        }
    


        [RPCTarget]
        public static void FlashBang()
        {
            LoggingBase<UnityEngine.Object>.Assert(instance != null, "You cannot use CinematicManager before it is created");

            if (instance == null)
                return;
            instance.DoFlashBang();
            
        }

        void DoFlashBang()
        {
            if (flashBangCoro != null)
            {
                StopCoroutine(flashBangCoro);
            }
            flashBangTime = 0;
            // Restarts the white flash: the overlay's alpha follows flashBang over flashBangLength
            // seconds, then holds the curve's value at 1.
            flashBangCoro = StartCoroutine(instance.Flash());
        }

        IEnumerator Flash()
        {
            while (fullScreen != null)
            {
                if (flashBangTime >= flashBangLength)
                {
                    fullScreen.color = new Color(1, 1, 1, flashBang.Evaluate(1f));
                    break;
                }
                else
                {
                    fullScreen.color = new Color(1, 1, 1, flashBang.Evaluate(flashBangTime/flashBangLength));
                    flashBangTime += Time.unscaledDeltaTime;
                }
                yield return new WaitForEndOfFrame();
            }
            flashBangCoro = null;
            yield break;
        }
            
        [RPCTarget]
        public static void EnableCinematicMode()
        {
            LoggingBase<UnityEngine.Object>.Assert(instance != null, "You cannot use CinematicManager before it is created");

            if (instance == null)
                return;
            // The assert only reports a repeated call; unlike DisableCinematicMode, execution
            // continues and the setup runs again.
            LoggingBase<UnityEngine.Object>.Assert(!instance.cinematicModeEnabled, "EnableCinematicMode called but it's already enabled!");
            EvilUI.HideLoadingScreen();
            SceneUI.Hide();
            GuiFadeOut(1);
            BorderFadeIn(1);

            // The player's hand is told about the mode change before the ring menu closes and the
            // flag is set.
            EvilHand.MyHand.OnCinematicModeChanged(true);

            if (instance.ringMenuPanel != null)
            {
                instance.ringMenuPanel.CloseMenu();
            }

            instance.cinematicModeEnabled = true;

            // empty the fog of war
            OutsideTerrain ot = EvilTerrain.GetOutsideTerrain();
            // The fog of war is uncovered for the cinematic, and DeUncoverAll reverses this on
            // exit.
            FogOfWarOutside fow = (ot != null) ? ot.GetComponent<FogOfWarOutside>() : null;
            if (fow != null)
            {
                fow.UncoverAll();
            }

            if (SoundManager.MusicManager != null)
            {
                // Music switching is locked for the cinematic and unlocked again in
                // DisableCinematicMode.
                SoundManager.MusicManager.AllowSwitchMusic = false;
            }

            // Removes hover-layer tile markers when the cinematic starts.
            TileMarkerManagerClient.UnmarkTiles(MarkerLayer.Hover, false, true);
        }

        [RPCTarget]
        public static void DisableCinematicMode()
        {
            LoggingBase<UnityEngine.Object>.Assert(instance != null, "You cannot use CinematicManager before it is created");

            if (instance == null)
                return;
            LoggingBase<UnityEngine.Object>.Assert(instance.cinematicModeEnabled, "DisableCinematicMode called but it's not enabled!");
            // A call when the mode is not active is ignored after the assert.
            if (!instance.cinematicModeEnabled) return;

            GodsCamera.StopCameraFollow();

            // The flag is cleared before the listeners run, so IsCinematicModeEnabled already
            // reports false inside OnCinematicModeDisabled.
            instance.cinematicModeEnabled = false;
            SceneUI.Show();

            GuiFadeIn(1);
            BorderFadeOut(1);

            {
                // NOTE: this is not efficient but it should happen only once - when cinematic mode ends
                OutsideTerrain ot = EvilTerrain.GetOutsideTerrain();
                FogOfWarOutside fow = (ot != null) ? ot.GetComponent<FogOfWarOutside>() : null;
                if (fow != null)
                {
                    fow.DeUncoverAll();
                }
            }

            EvilHand.MyHand.OnCinematicModeChanged(false); 
            // The hand is shown again only when the camera is in the DungeonMine status.
            EvilHand.MyHand.SetVisible(GodsCamera.instance.cameraStatus == GodsCamera.CameraStatus.DungeonMine);
            if (OnCinematicModeDisabled != null)
                OnCinematicModeDisabled.Invoke();

            if (SoundManager.MusicManager != null)
            {
                SoundManager.MusicManager.AllowSwitchMusic = true;
            }
        }
    }
}
