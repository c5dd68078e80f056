/*
 * Fills one chat line's sender and message texts from a ChatLine and sizes the message to the
 * space left. The sender text depends on the line type: the plain name, a localised team or
 * private format, or empty with a yellow or red colour for system, quickgame and notification
 * lines. A human sender's player colour then overrides that colour.
 */
using Seltalia.Shared;
using System;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class ChatLogLine : EvilBehaviour
    {
        [SerializeField]
        private UnityEngine.Object player;
        [SerializeField]
        private UnityEngine.Object message;
        private Seltalia.Shared.ChatLine chatLine;

        private UpgradeToTMPro _player
        {
            get
            {
                return new UpgradeToTMPro(this.player);
            }
        }

        private UpgradeToTMPro _message
        {
            get
            {
                return new UpgradeToTMPro(this.message);
            }
        }

        public ChatLine ChatLine
        {
            get
            {
                return this.chatLine;
            }
        }

        public void SetChatLine(ChatLine line)
        {
            this.chatLine = line;
            
            switch (line.Type)
            {
                case ChatLineType.All:
                case ChatLineType.Global:
                    this._player.s_text(line.PlayerName);
                    break;
                case ChatLineType.Team:
                    this._player.s_text(LocaManager.GetDirect(Loca.ui_menu_chat_team, Loca.Player.PlayerName, line.PlayerName));
                    break;
                case ChatLineType.Private:
                case ChatLineType.GlobalPrivate:
                    this._player.s_text(LocaManager.GetDirect(Loca.ui_menu_chat_private, Loca.Player.PlayerName, line.PlayerName));
                    break;
                case ChatLineType.System:
                case ChatLineType.Quickgame:
                    this._player.s_color(Color.yellow);
                    this._player.s_text(String.Empty);
                    break;
                case ChatLineType.Notification:
                    this._player.s_color(new Color(1f, 0.25f, 0.25f));
                    this._player.s_text(String.Empty);
                    break;

            }

            // With no sender text the message moves to the start of the line, so no gap is left
            // for a name.
            if (string.IsNullOrEmpty(this._player.text))
            {
                this._message.rectTransform.anchoredPosition = Vector2.zero;
            }

            // Sender is cast to OwnerEn; only human senders whose player stats are found get
            // recoloured.
            if (((OwnerEn)line.Sender).IsHuman())
            {
                var stats = ManagerBehaviour<PlayerStatsClient>.GetInstance((OwnerEn)(byte)line.Sender, false);
                if (stats != null)
                {
                    this._player.s_color(stats.PlayerColor);
                }
            }

            // The message width is what remains of 1000 units after the sender text and the
            // message's x offset, e.g. 1000 - 120 - 130 = 750.
            this._message.rectTransform.sizeDelta = new Vector2(1000f - this._player.preferredWidth - this._message.rectTransform.anchoredPosition.x, 0f);
            this._message.s_text(line.Message);
        }


    }
}
