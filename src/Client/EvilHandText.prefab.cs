/*
 * Shows a single text label, with an optional gold symbol, that follows the mouse while the local
 * hand is visible. Static setters, some of them RPC targets, write into the one registered
 * instance and do nothing when none is enabled. EvilUpdate hides the background whenever the hand
 * is hidden or the label is empty, and otherwise moves the box to the mouse position.
 */
using System;
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class EvilHandText : EvilBehaviour, IEvilUpdate
    {
        public static EvilHandText instance;

        void IEvilUpdate.EvilUpdate()
        {
            if ((hand == null) || (background == null) || (label == null))
            {
                return;
            }

            // Visibility depends on both the hand and the label text, so setting text alone does
            // not show the box while the hand is hidden.
            if (!hand.IsVisible || string.IsNullOrEmpty(_label.text))
            {
                background.gameObject.SetActive(false);
            }
            else
            {
                background.gameObject.SetActive(true);

                GetComponent<RectTransform>().anchoredPosition = EvilUI.GetMouseGUIPoint();
            }
        }

        /// <summary>
        /// Wraps the serialized label object each time it is read.
        /// </summary>
        UpgradeToTMPro _label
        {
            get { return new UpgradeToTMPro(this.label); }
        }

        [SerializeField]
        private UnityEngine.Object label;

        [SerializeField]
        Image background;

        [SerializeField]
        Image symbol;

        private EvilHand hand;
        private bool initialized = false;

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            LoggingBase<UnityEngine.Object>.Assert(this, instance == null, "There is another EvilHandText instance, only one is allowed!");
            instance = this;

            // EvilStart calls Init the first time; this covers later re-enables, which fetch the
            // hand again and clear the text.
            if (initialized)
            {
                Init();
            }
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();
            LoggingBase<UnityEngine.Object>.Assert(this, instance == this, "There was another EvilHandText instance, only one is allowed!");
            instance = null;
        }

        protected override void EvilStart()
        {
            base.EvilStart();

            initialized = true;

            Init();
        }

        private void Init()
        {
            hand = EvilHand.MyHand;

            Clear();
        }

        [RPCTarget]
        public static void SetText(LocaManager.Translation loca)
        {
            SetText_deprecated(LocaManager.Get(loca));
        }

        [RPCTarget]
        public static void Clear()
        {
            SetText_deprecated(null);
        }

        /// <summary>
        /// Always hides the gold symbol; an empty or null text also hides the background and blanks
        /// the label.
        /// </summary>
        [RPCTarget]
        public static void SetText_deprecated(string text)
        {
            if (instance == null)
            {
                return;
            }

            instance.symbol.gameObject.SetActive(false);

            if (string.IsNullOrEmpty(text))
            {
                instance.background.gameObject.SetActive(false);
                UpgradeToTMPro label = instance._label;
                label.s_text(string.Empty);
            }
            else
            {
                instance.background.gameObject.SetActive(true);
                instance._label.s_text(text);
            }
        }

        /// <summary>
        /// Like SetText_deprecated, but shows the gold symbol together with the text and hides it
        /// again for an empty one.
        /// </summary>
        public static void SetGoldText(string text)
        {
            if (instance == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(text))
            {
                instance.background.gameObject.SetActive(false);
                UpgradeToTMPro label = instance._label;
                label.s_text(string.Empty);
                instance.symbol.gameObject.SetActive(false);
            }
            else
            {
                instance.background.gameObject.SetActive(true);
                instance._label.s_text(text);
                instance.symbol.gameObject.SetActive(true);
            }
        }
    }
}
