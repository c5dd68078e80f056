/*
 * Shows one line of localized speech as a screen-space label that follows a Dialog3D speaker's
 * head. Init sets the text and a deadline of server time plus the dialog length. Each update then
 * ends the subtitle at the deadline, hides it when the speaker is gone, off screen or hidden by
 * fog of war, or moves it to the projected head point plus a fixed offset. On timeout it raises
 * OnFinished so an owner can clean up, or destroys itself when nobody listens.
 */
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class Subtitle3D : EvilBehaviour, IEvilUpdate
	{
        [SerializeField]
        Object text;

        UpgradeToTMPro _text
        {
            get { return new UpgradeToTMPro(text); }
        }

        Dialog3D provider;
        float timeout;
        public event System.Action<Dialog3D> OnFinished = null;

        /// <summary>
        /// Screen-space offset added after projection, 41 units upward by default.
        /// </summary>
        [SerializeField]
        Vector3 delta = 41.0f * Vector3.up;

        /// <summary>
        /// Shared by all instances: a point offset 0.2 units up from the AboveHead bone.
        /// </summary>
        static CommonBonePositionOffset positionAboveHead = new CommonBonePositionOffset()
        {
            bone = CommonBones.AboveHead,
            positionOffset = new Vector3(0.0f, 0.2f, 0.0f)
        };

        void IEvilUpdate.EvilUpdate ()
        {
            // The deadline is checked before anything else, so a subtitle still ends even after
            // its speaker is gone.
            if(ServerTime.time >= timeout) {
                if(OnFinished != null) OnFinished(provider); else Destroy(gameObject);
                return;
            }

            if(provider == null) {
	            if (text != null) _text.s_enabled(false);
	            return;
            }

            bool visible;
            Vector3 pos = EvilUI.WorldToGUIPoint(positionAboveHead.GetPosition(provider.gameObject), out visible) + delta;
            if(!visible) {
                _text.s_enabled(false);
                return;
            }
            FogOfWarHide fog = provider.GetComponent<FogOfWarHide>();
            if(fog != null) {
                _text.s_enabled(fog != null && fog.IsVisible);
            }
            else {
                _text.s_enabled(true);
            }
            // The position is written only while the label is shown.
            if(_text.enabled) {
                transform.GetComponent<RectTransform>().anchoredPosition = pos;
            }
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            // When a text reference is set, it is replaced by the text object UpgradeToTMPro finds
            // on this GameObject.
            if (text != null) text = UpgradeToTMPro.FromGameObject(gameObject).textObject;

            _text.s_text(string.Empty);
        }

        public void Init(Dialog3D provider, Seltalia.Shared.Loca.Entry loca) {
            this.provider = provider;
            if(text == null) return;
            _text.s_text(LocaManager.Get(loca));
            _text.s_enabled(true);
            timeout = ServerTime.time + DialogsShared.GetDialogLength(loca);
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
	}
}
