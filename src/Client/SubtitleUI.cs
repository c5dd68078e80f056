/*
 * Screen subtitle bar driven by static ShowSubtitle and Clear calls, which fan out through static
 * delegates to every subscribed SubtitleUI. Showing a line sets the localized text, an optional
 * voice portrait and a countdown in seconds. Each update shrinks the countdown by frame time,
 * sizes the portrait container to fit the label, and clears everything when the countdown reaches
 * zero. Instances subscribe on enable and unsubscribe on disable, and with subtitles off in the
 * config the component disables itself right after subscribing.
 */
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class SubtitleUI : EvilBehaviour, IEvilUpdate
    {
        [SerializeField]
        Object label;

        UpgradeToTMPro _label
        {
            get { return new UpgradeToTMPro(label); }
        }

        [SerializeField]
        Image portrait;

        [SerializeField]
        RectTransform portraitContainer;
        [SerializeField]
        float timeout;

        /// <summary>
        /// Static, so callers need no instance; with no subscriber, ShowSubtitle and Clear do
        /// nothing.
        /// </summary>
        static System.Action<Loca.Entry, float> OnShowSubtitle;
        static System.Action OnClearSubtitle;

        void IEvilUpdate.EvilUpdate ()
        {
            // Zero or negative means nothing is showing, so no layout or countdown work runs.
            if(timeout <= 0.0f) return;
            if(portraitContainer != null) {
                Vector2 size = _label.rectTransform.sizeDelta;
                // A preferred width of 300 in a 500-wide label gives a 300-wide container, while a
                // preferred width of 700 stays capped at 500.
                size.x = Mathf.Min(_label.preferredWidth, size.x);
                portraitContainer.sizeDelta = size;
            }
            timeout -= Time.deltaTime;
            if(timeout <= 0.0f) {
                // Clear goes through the static delegate, so one expiring instance clears every
                // subscribed subtitle bar.
                Clear();
            }
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            OnShowSubtitle += OnShow;
            OnClearSubtitle += OnClear;
            this.enabled = Config.Subtitles;
            if(portrait != null) {
                portrait.enabled = false;
            }
        }

        protected override void OnEvilDisable()
        {
            OnShowSubtitle -= OnShow;
            OnClearSubtitle -= OnClear;
            base.OnEvilDisable();
        }

        public static void ShowSubtitle(Loca.Entry loca, float timeout)
        {
            if(OnShowSubtitle != null) OnShowSubtitle(loca, timeout);
        }

        public static void Clear()
        {
            if(OnClearSubtitle != null) OnClearSubtitle();
        }

        void OnShow(Loca.Entry loca, float timeout)
        {
            if(portrait != null) {
                Sprite sprite = EvilUIConstants.Instance.GetVoicePortrait(loca);
                portrait.sprite = sprite;
                // The portrait is hidden when no voice portrait exists for this line.
                portrait.enabled = sprite != null;
            }
            this.timeout = timeout;
            _label.s_text(LocaManager.Get(loca));
        }

        void OnClear()
        {
            this.timeout = 0.0f;
            _label.s_text(string.Empty);
            if(portrait != null) {
                portrait.enabled = false;
            }
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }
}
