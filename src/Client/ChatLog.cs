/*
 * Runs the in-game chat window: incoming lines of the selected types go into a scroll view and
 * into short-lived preview lines, and typed text is sent as an all, team or command message. The
 * enabled instance sits in a static field so the static Show, Hide and scroll methods can reach
 * it, returning false or doing nothing when none is enabled. On enable it subscribes to new
 * messages, input submission and config reloads, starts or stops the chat manager per the config,
 * and starts hidden; disable removes those subscriptions.
 */
using Seltalia.Client;
using Seltalia.Shared;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class ChatLog : EvilBehaviour, IEvilUpdate
    {
        /// <summary>
        /// Bit flags of the line types this log shows; a message is dropped unless it shares at
        /// least one flag with them.
        /// </summary>
        [SerializeField]
        [EnumFlags]
        private ChatLineType type;
        [SerializeField]
        private ChatLogLine linePrototype;
        [SerializeField]
        private EvilScrollRect scrollRect;
        [SerializeField]
        private UnityEngine.UI.InputField inputField;
        [SerializeField]
        private UnityEngine.Object inputFieldLabel;
        [SerializeField]
        float previewTimeOut = 5f;
        [SerializeField]
        private RectTransform preview;
        /// <summary>
        /// Read through IsVisible; starts true so the Hide call at the end of enabling runs, since
        /// HideInstance returns early when not visible.
        /// </summary>
        private bool visible = true;
        /// <summary>
        /// Set by HideInstance and consumed in LateUpdate, which is when visible turns false.
        /// </summary>
        private bool hide = false;
        private bool isTeamMsg = false;
        void IEvilUpdate.EvilUpdate()
        {
            // Polls the chat manager only while the same config setting that makes
            // OnAfterConfigReload initialise it is on.
            if (Config.ShowQuickgameNotification)
            {
                ChatManager.DoUpdate();
            }
        }

        private UpgradeToTMPro _inputFieldLabel
        {
            get
            {
                return new UpgradeToTMPro(this.inputFieldLabel);
            }
        }

        /// <summary>
        /// Last enabled ChatLog; OnEvilDisable sets it to null unconditionally.
        /// </summary>
        static ChatLog instance;
        public static bool IsVisible { get { return instance != null && instance.visible; } }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            instance = this;
            this.linePrototype.gameObject.SetActive(false);
            ChatManager.OnNewChatMessage += this.NewChatMessage;
            if (this.inputField != null)
            {
                this.inputField.onEndEdit.AddListener(this.SubmitMessage);
            }
            Config.OnAfterConfigReloadClient += this.OnAfterConfigReload;

            this.OnAfterConfigReload();
            Hide();
        }

        protected override void OnEvilDisable()
        {
            instance = null;
            ChatManager.OnNewChatMessage -= this.NewChatMessage;
            if (this.inputField != null)
            {
                this.inputField.onEndEdit.RemoveListener(this.SubmitMessage);
            }
            Config.OnAfterConfigReloadClient -= this.OnAfterConfigReload;
            base.OnEvilDisable();
        }

        private void OnAfterConfigReload()
        {
            if (Config.ShowQuickgameNotification)
            {
                ChatManager.Init();
            }
            else
            {
                ChatManager.DeInit();
            }
        }

        /// <summary>
        /// I know... this is so verwirred but toggling has to happen somewhere, so we do it here
        /// </summary>
        public static bool Show(bool team)
        {
            if (instance == null)
            {
                return false;
            }
            return instance.ShowInstance(team);
        }


        public bool ShowInstance(bool team)
        {
            // Team messages are possible only in team deathmatch or team domination; in any other
            // mode the request becomes an all-player message.
            team &= UtilsClient.CurrentGameMode == GameMode.TeamDeathmatch || UtilsClient.CurrentGameMode == GameMode.TeamDomination;
            this.isTeamMsg = team;
            this.visible = true;
            if (this.scrollRect != null)
            {
                this.scrollRect.gameObject.SetActive(true);
            }
            if (this.inputField != null)
            {
                this.inputField.gameObject.SetActive(true);

                var _inputFieldLabel = this._inputFieldLabel;
                _inputFieldLabel.s_text(LocaManager.Get(!team ? Loca.ui_menu_chat_say : Loca.ui_menu_chat_teamsay));
                // Narrows the input text to fit beside the label: content width minus the label's
                // preferred width minus a 10-unit gap, e.g. 600 - 80 - 10 = 510.
                this.inputField.textComponent.rectTransform.sizeDelta = new Vector2(this.scrollRect.Content.rect.width - this._inputFieldLabel.preferredWidth - 10f, 0f);

                this.inputField.ActivateInputField();
                this.inputField.Select();

            }
            Image image = this.GetComponent<Image>();
            if (image != null)
            {
                image.enabled = true;
            }

            if (this.preview != null)
            {
                this.preview.gameObject.SetActive(false);
            }

            return true;
        }
        /// <summary>
        /// I know... this is so verwirred but toggling has to happen somewhere, so we do it here
        /// </summary>
        public static bool Hide()
        {
            if (instance == null)
            {
                return false;
            }
            return instance.HideInstance();
        }

        public bool HideInstance()
        {
            // Returns false when already hidden, so callers can tell whether this call hid the
            // chat.
            if (!visible)
            {
                return false;
            }
            this.hide = true;// wait for next frame to avoid another quick input event to pop up chat again
            if (this.scrollRect != null)
            {
                this.scrollRect.gameObject.SetActive(false);
            }
            if (this.inputField != null)
            {
                this.inputField.gameObject.SetActive(false);
            }
            Image image = this.GetComponent<Image>();
            if (image != null)
            {
                image.enabled = false;
            }

            if (this.preview != null)
            {
                this.preview.gameObject.SetActive(true);
            }

            return true;
        }


        private void NewChatMessage(ChatLine chatLine)
        {
            if ((chatLine.Type & this.type) == 0)
            {
                return;
            }

            var line = UnityEngine.Object.Instantiate(this.linePrototype);
            line.SetChatLine(chatLine);
            line.transform.SetParent(this.scrollRect.Content, false);
            line.gameObject.SetActive(true);
            // Setting 1 first means the final 0 is always a change of value, even if the bar
            // already sat at 0.
            this.scrollRect.SetScrollbarValue(1f);
            this.scrollRect.SetScrollbarValue(0f);

            // Keeps at most 100 lines: with 103 children the first three, the oldest, are
            // destroyed; Destroy takes effect at the end of the frame, so the indices stay stable
            // during the loop.
            int removeLineCount = this.scrollRect.Content.childCount - 100;
            for (int i = 0; i < removeLineCount; i++)
            {
                UnityEngine.Object.Destroy(this.scrollRect.Content.GetChild(i).gameObject);
            }

            var previewLine = UnityEngine.Object.Instantiate(this.linePrototype);
            previewLine.SetChatLine(chatLine);
            previewLine.transform.SetParent(this.preview, false);
            previewLine.gameObject.SetActive(true);
            // The preview copy removes itself after previewTimeOut seconds, independently of the
            // scroll-view copy.
            GameObject.Destroy(previewLine.gameObject, this.previewTimeOut);
        }

        private void SubmitMessage(string text)
        {
            // onEndEdit also fires when the field loses focus; only Return sends, otherwise the
            // field is reactivated so typing stays in the chat.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (!string.IsNullOrEmpty(text))
                {
                    this.inputField.text = string.Empty;
                    // A leading slash marks a command, which goes to the chat manager's parser
                    // instead of being sent as text.
                    if (text[0] == '/')
                    {
                        ChatManager.ParseAndSendMessage(text);
                    }
                    else
                    {
                        if (this.isTeamMsg)
                        {
                            ChatManager.SendIngameTeamMessage(text);
                        }
                        else
                        {
                            ChatManager.SendIngameMessage(text);
                        }
                    }
                }
            }
            else
            {
                this.inputField.ActivateInputField();
                this.inputField.Select();
            }
        }

        public static void ScrollUp()
        {
            if (instance == null)
            {
                return;
            }
            instance.scrollRect.ScrollStepUp();
        }
        public static void ScrollDown()
        {
            if (instance == null)
            {
                return;
            }
            instance.scrollRect.ScrollStepDown();
        }

        void LateUpdate()
        {
            // Runs after the frame's updates, so IsVisible still reports true for the rest of the
            // frame in which Hide was called.
            if (hide)
            {
                visible = false;
                hide = false;
            }
        }
    }
}
