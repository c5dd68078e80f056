/*
 * Decides once whether an owner has won or lost, plays an extro script, then reports the result
 * and pauses the game. Losing comes from the dungeon heart dying. Winning comes from victory
 * points, from holding every flag pole's sector in sandbox, or from the other players being wiped
 * out. Scripts and cheats can also call Win and Lose. Both go through StartExtro, whose finish
 * step shows the UI.
 */
using System;
using System.Collections.Generic;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using Seltalia.Shared;
using static Seltalia.Shared.Updater;

namespace Seltalia.Server
{
    public class GameOverManager : ManagerComponent<GameOverManager>, IComponentCreationCallback      
    {
        

        [Constant]
        [Description("Extro script to start after the player has won - via game logic, not via GameOver ScriptAction")]
        [Persist]
        ScriptContainer playerWonExtroScript;

        [Constant]
        [Description("Extro script to start after the player has lost - via game logic (destroyed dungeon heart for example), not via GameOver ScriptAction")]
        [Persist]
        private ScriptContainer playerLostExtroScript;

        /// <summary>
        /// Persisted together with hasLost. Once either is true, later Win and Lose calls are
        /// ignored.
        /// </summary>
        [Persist]
        [Hidden]
        bool hasWon = false;
        [Persist]
        [Hidden]
        private bool hasLost = false;


        public GameOverManager()
        {

        }

        public bool HasWon { get { return hasWon; } }
        public bool HasLost { get { return hasLost; } }

        /// <summary>
        /// Every subscription is made only on first creation.
        /// </summary>
        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                var dungeonHeart = DungeonHeart.GetInstance(Owner);
                if (dungeonHeart != null)
                {
                    dungeonHeart.Entity.Combat.Died.Register0(OnDied);
                }

                var info = ServerUtils.CurrentSceneInfo;
                // Victory points decide multiplayer modes other than Deathmatch and
                // TeamDeathmatch. Sector ownership decides sandbox games that are not in endless
                // mode.
                if (info.IsMultiplayer() && ServerUtils.CurrentGameMode != GameMode.Deathmatch && ServerUtils.CurrentGameMode != GameMode.TeamDeathmatch)
                {
                    Entity.Cmp<PlayerStats>().VictoryPointsChanged.Register(new EventManager.SenderOnly<PlayerStats>(OnVictoryPointsChanged));
                }
                else if (ServerUtils.CurrentSceneInfo.IsSandbox())
                {
                    if (!ServerUtils.CurrentGameSettings.EndlessMode)
                    {
                        var rs = World.Cmp<RegionSectors>();
                        if (rs != null)
                        {
                            foreach (Sector sector in rs.sectorList)
                            {
                                sector.OwnerChanged += OnSectorOwnerChanged;
                            }
                        }
                    }
                }
            }

           
        }

        /// <summary>
        /// Acts only when the changed sector belongs to this owner. It returns as soon as any flag
        /// pole stands in a sector held by another owner, and it wins only if at least one flag
        /// pole exists.
        /// </summary>
        void OnSectorOwnerChanged(Sector sector, OwnerEn newOwner)
        {
            if (sector.Owner != Owner)
            {
                return;
            }

            bool handled = false;
            foreach(FlagPole fp in World.CmpList<FlagPole>())
            {
                if (fp.Sector.Owner != Owner)
                {
                    return;
                }
                handled = true;
            }

            if (handled)
            {
                Win(null);
            }
        }

        /// <summary>
        /// Disables every script container, logging and skipping any that throw. It then destroys
        /// every script activity, working from a copied list. An extro runs only outside
        /// multiplayer and reports back through its finished event. Otherwise the finish step runs
        /// at once.
        /// </summary>
        void StartExtro(ScriptContainer extro)
        {
            
            foreach (var sc in World.CmpList<ScriptContainer>())
            {
                try
                {
                    sc.Enabled = false;
                }
                catch(Exception e)
                {
                    LoggingBase<IComponent>.Error(sc, e);
                    // gulp
                }
            }
            var activities = new List<ScriptActivity>(World.CmpList<ScriptActivity>());
            foreach (var act in activities)
            {
                World.Destroy(act);
            }

            LoggingBase<IComponent>.Assert(this, extro == null || !ServerUtils.CurrentSceneInfo.IsMultiplayer(), "You may not define an extro script on a multiplayer map (ExtroScript: {0})", extro);

            if (extro != null && !ServerUtils.CurrentSceneInfo.IsMultiplayer())
            {
                extro.Enabled = true;
                extro.ScriptActivityFinishedEvent.Register(OnExtroScriptFinished);
                extro.DoTrigger(null);
            }
            else
            {
                OnExtroScriptFinished();
            }
        }

        
		/// <summary>
		/// Uses the passed extro if there is one, otherwise the configured won extro.
		/// </summary>
		public void Win(ScriptContainer extroScript)
        {
            if (hasWon || hasLost)
            {
                return;
            }
            hasWon = true;

            StartExtro(extroScript ?? playerWonExtroScript);
        }


		/// <summary>
		/// Also marks the player's stats as not alive, which CheckForWipeOut relies on.
		/// </summary>
		public void Lose(ScriptContainer extroScript)
        {
            if (hasWon || hasLost)
            {
                return;
            }
            hasLost = true;
            var stats = Entity.Cmp<PlayerStats>();
            if (stats != null)
            {
                stats.Alive = false;
            }
            StartExtro(extroScript ?? playerLostExtroScript);
        }

        void OnExtroScriptFinished()
        {
            if (hasWon)
            {
                RGameOverManagerUI.Won(this, Owner);
            }
            else if (hasLost)
            {
                RGameOverManagerUI.Lost(this, Owner);
            }
            else
            {
                LoggingBase<IComponent>.Fail(this, "GameOverManager.OnExtroScriptFinished called but we've neither won nor lost? How can that be?");
            }

            

            // A single-player game always pauses. In multiplayer only a win pauses; a loss does
            // not.
            if (!ServerUtils.CurrentSceneInfo.IsMultiplayer() || hasWon)
            {
                AI.Updater.AddNextFrame(PauseGame);
            }
            
        }

        void PauseGame(float timeLeft, TimedEvent timedEvent)
        {
            Internal.Server.NetworkServer.SetServerSpeed(0);
        }

        /// <summary>
        /// Collects the living human players. If exactly one of the two alliances still has living
        /// members, all living humans are returned as winners. Otherwise the list is kept only when
        /// at most one player is alive: a lone survivor is returned, while two survivors without
        /// alliances give an empty list.
        /// </summary>
        List<PlayerStats> CheckForWipeOut()
        {
            List<PlayerStats> livingPlayers = new List<PlayerStats>();
            bool alliance1Alive = false;
            bool alliance2Alive = false;
            foreach (PlayerStats stats in World.CmpList<PlayerStats>())
            {
                if (!stats.Entity.Owner.IsHuman() || !stats.Alive)
                {
                    continue;
                }
                livingPlayers.Add(stats);
                if (stats.Alliance == AllianceEn.Alliance1)
                {
                    alliance1Alive = true;
                }
                else if (stats.Alliance == AllianceEn.Alliance2)
                {
                    alliance2Alive = true;
                }
                else
                {
                    LoggingBase<IComponent>.Assert(stats, stats.Alliance == AllianceEn.None, "Human player stats alliance is set to something other than None, 1 or 2 - do don't allow that at the moment.");
                }
            }

            if (alliance1Alive ^ alliance2Alive)
            {
                // exactly one is alive
                return livingPlayers;
            }

            if (livingPlayers.Count > 1)
            {
                livingPlayers.Clear();
            }
            return livingPlayers;
        }

        /// <summary>
        /// Lose runs first, so this player is already marked not alive when the wipe-out check
        /// counts survivors.
        /// </summary>
        void OnDied()
        {
            Lose(null);

            if (ServerUtils.CurrentSceneInfo.IsMultiplayer())
            {
                var players = CheckForWipeOut();
                foreach (PlayerStats player in players)
                {
                    player.Entity.Cmp<GameOverManager>().Win(null);
                }
            }
        }

        /// <summary>
        /// When a player reaches the victory point target, every other living human outside that
        /// player's alliance loses, and then the player wins. If the player's alliance is None,
        /// every other living human loses.
        /// </summary>
        void OnVictoryPointsChanged(PlayerStats playerStats)
        {
            if (playerStats.VicotryPoints >= ServerUtils.CurrentGameSettings.VictoryPoints)
            {
                foreach (PlayerStats stats in World.CmpList<PlayerStats>())
                {
                    if (stats == playerStats || !stats.Entity.Owner.IsHuman() || !stats.Alive || (playerStats.Alliance != AllianceEn.None && stats.Alliance == playerStats.Alliance))
                    {
                        continue;
                    }
                    stats.Entity.Cmp<GameOverManager>().Lose(null);
                }
                playerStats.Entity.Cmp<GameOverManager>().Win(null);
            }
        }

        /// <summary>
        /// Cheat RPC that makes the sending player's owner win, if that owner has a manager.
        /// </summary>
        [RPCTarget]
        static void CheatWinGame(Player sendingPlayer)
        {
            var goManager = World.Cmp<GameOverManager>(sendingPlayer.Owner);
            if (goManager != null)
            {
                goManager.Win(null);
            }
        }

        /// <summary>
        /// Cheat RPC that makes the sending player's owner lose, if that owner has a manager.
        /// </summary>
        [RPCTarget]
        static void CheatLoseGame(Player sendingPlayer)
        {
            var goManager = World.Cmp<GameOverManager>(sendingPlayer.Owner);
            if (goManager != null)
            {
                goManager.Lose(null);
            }
        }
    }
}
