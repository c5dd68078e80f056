/*
 * Shows one player's row in a multiplayer stats panel: a tinted background, faction icon, name,
 * tier and score. OnEvilEnable reads the game mode once to choose the score label. SetPlayer binds
 * the player and looks up their throne room heart. EvilUpdate then refreshes the row on each
 * update while a player is bound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Client;
using Seltalia.Shared;
using Seltalia.Internal.Client;
using CPlayer = Seltalia.Client.PlayerStatsClient;

namespace Seltalia.Client
{
    public class MultiplayerStatsSlot : EvilBehaviour, IEvilUpdate
    {
        [SerializeField]
        Image background;
        
        [SerializeField]
        UnityEngine.Object rank;
        
        [SerializeField]
        Image faction;
        
        [SerializeField]
        UnityEngine.Object playerName;
        
        [SerializeField]
        public GameObject noMore;
        
        [SerializeField]
        UnityEngine.Object scoreLabel;
        
        [SerializeField]
        UnityEngine.Object score;
        
        [SerializeField]
        UnityEngine.Object dungeonLevel;
        
        [SerializeField]
        RectTransform dungeonLevelLine;
        
        private CPlayer player;
        private CombatClient heart;
        private bool deathmatch;
        
        /// <summary>
        /// Each wrapper property builds a new UpgradeToTMPro around its serialized object on every
        /// access; nothing is cached.
        /// </summary>
        public UpgradeToTMPro _rank { get { return new UpgradeToTMPro(rank); } }
        UpgradeToTMPro _playerName { get { return new UpgradeToTMPro(playerName); } }
        UpgradeToTMPro _scoreLabel { get { return new UpgradeToTMPro(scoreLabel); } }
        UpgradeToTMPro _score { get { return new UpgradeToTMPro(score); } }
        UpgradeToTMPro _dungeonLevel { get { return new UpgradeToTMPro(dungeonLevel); } }
        
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            
            // Both Deathmatch and TeamDeathmatch count as deathmatch. The mode is read only on
            // enable, so the label and score format stay fixed until the slot is enabled again.
            deathmatch = NetworkClient.Instance.CurrentGameMode == GameMode.Deathmatch ||
                NetworkClient.Instance.CurrentGameMode == GameMode.TeamDeathmatch;
            _scoreLabel.s_text(LocaManager.Get(deathmatch ? Loca.menu_room_throneroom_title : Loca.ui_multiplayer_score));
        }
        
        void IEvilUpdate.EvilUpdate()
        {
            // Until SetPlayer runs, the row is not updated.
            if (player != null)
            {
                background.color = (player.IsPlayerConnected ? player.PlayerColor : Color.gray);
                // A disconnected player gets a gray background and the disconnect sprite in place
                // of the faction icon.
                if (!player.IsPlayerConnected)
                {
                    faction.sprite = EvilUI.LoadSprite("ui_mp_disconnect");
                } 
                
                _playerName.s_text(player.PlayerName);
                // In deathmatch, a heart at 37.6 of 100 health shows "38 / 100", and it shows ""
                // when no heart was found. Otherwise victory points are shown against the game's
                // target, e.g. "3 / 10".
                _score.s_text(deathmatch ? (heart != null ? Mathf.RoundToInt(heart.Health) + " / " + Mathf.RoundToInt(heart.MaxHealth) : "") : player.VictoryPoints + " / " +  UtilsClient.CurrentGameSettings.VictoryPoints);
                _dungeonLevel.s_text("" + player.Tier);
                
            }
        }
        
        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
        
        public void SetPlayer(CPlayer player)
        {
            this.player = player;
            faction.sprite = ConstantsClient.GetFactionIcon(player.CurrentFaction);
            ThroneRoomClient thr = ThroneRoomClient.GetInstance(player.Owner);
            // If no throne room exists for the owner, heart keeps its earlier value, which is null
            // on a fresh slot.
            if (thr != null)
            {
                heart = thr.Heart;
            }
        }
        
        /// <summary>
        /// Forwards the explicit interface property to the inherited _Debug_Updater.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }
}
