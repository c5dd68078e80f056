/*
 * Lets the player rebind one key by clicking this image. A click starts a keys-only scan in the
 * input manager and switches the image to its scanning sprite, colour and pending text.
 * HandleKeyScan then either rejects the key or restores the normal look. In the second case it
 * updates the key description and raises onKeyConfigChanged with the configuration name and the
 * new key.
 */
using Seltalia.Shared;
using TeamUtility.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    [RequireComponent(typeof(Image))]
    public class EvilRebindInput : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private Sprite m_normalState;

        [SerializeField]
        private Sprite m_scanningState;

        [SerializeField]
        private Color m_normalColor = new Color(1f, 1f, 1f, 0f);

        [SerializeField]
        private Color m_scanningColor = new Color(1f, 1f, 1f, 1f);

        [SerializeField]
        private UnityEngine.Object m_keyDescription;

        [SerializeField]
        public string m_inputConfigName;

        [SerializeField]
        public KeyCode keyCode;

        static string[] m_axisNames = { "X", "Y", "3rd", "4th", "5th", "6th", "7th", "8th", "9th", "10th" };

        [SerializeField]
        private float m_timeout;

        private Image m_image;

        [SerializeField]
        private KeyConfigChangedEvent onKeyConfigChanged;

        [SerializeField]
        private LocaSerializable m_pendingLocaText;

        UpgradeToTMPro _m_keyDescription
        {
            get { return new UpgradeToTMPro(this.m_keyDescription); }
        }

        // Use this for initialization
        private void Start()
        {
            this.m_image = GetComponent<Image>();
            this.m_image.overrideSprite = this.m_normalState;
            this.m_image.color = m_normalColor;
            this._m_keyDescription.s_text(LocaManager.FormatKeyCode(keyCode));
        }

        [System.Serializable]
        public class KeyConfigChangedEvent : UnityEvent<string, KeyCode> { }

        public void OnPointerDown(PointerEventData data)
        {
            this.ScanForKey();
        }

        public void ScanForKey()
        {
            // A click while any scan is running is ignored, so a second scan is never started on
            // top of it.
            if (!InputManager.IsScanning)
            {
                this.m_image.overrideSprite = this.m_scanningState;
                this.m_image.color = m_scanningColor;
                _m_keyDescription.s_text(LocaManager.Get(m_pendingLocaText));

                ScanSettings scanSettings;
                // Joystick 0, keys only, with Cancel as the cancel button and m_timeout as the
                // timeout.
                scanSettings.joystick = 0;
                scanSettings.cancelScanButton = "Cancel";
                scanSettings.timeout = m_timeout;
                scanSettings.userData = null;
                scanSettings.scanFlags = ScanFlags.Key;
                InputManager.StartScan(scanSettings, new ScanHandler(this.HandleKeyScan));
            }
        }

        private bool HandleKeyScan(ScanResult result)
        {
            // Rejected keys return false without restoring the normal look, so the button keeps
            // its scanning appearance.
            if (!IsKeyValid(result.key))
            {
                return false;
            }

            if (result.key != KeyCode.None)
            {
                // Backspace clears the binding: it is reported as KeyCode.None and the description
                // is emptied.
                result.key = (result.key == KeyCode.Backspace) ? KeyCode.None : result.key;

                _m_keyDescription.s_text(result.key != KeyCode.None
                    ? LocaManager.FormatKeyCode(result.key)
                    : string.Empty);

                this.onKeyConfigChanged.Invoke(this.m_inputConfigName, result.key);
            }
            else
            {
                // A result without a key keeps the binding and shows keyCode again; this handler
                // never changes keyCode itself.
                _m_keyDescription.s_text(LocaManager.FormatKeyCode(keyCode));
            }

            this.m_image.overrideSprite = this.m_normalState;
            this.m_image.color = m_normalColor;
            return true;
        }

        private bool IsKeyValid(KeyCode key)
        {
            bool ret = true;

            // In Unity's KeyCode order the mouse buttons start at Mouse0 and joystick buttons
            // follow them, so both are rejected. Command and Windows keys are rejected too, and
            // KeyCode.None passes.
            if (key >= KeyCode.Mouse0)
            {
                ret = false;
            }
            else if (key == KeyCode.LeftCommand || key == KeyCode.RightCommand)
            {
                ret = false;
            }
            else if (key == KeyCode.LeftWindows || key == KeyCode.RightWindows)
            {
                ret = false;
            }

            return ret;
        }
    }
}
