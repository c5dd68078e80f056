/*
 * Supplies a Reward paying victory points, with the amount depending on the game mode
 * NetworkServer reports. GiveReward adds them to the owner's PlayerStats; in TeamDeathmatch or
 * TeamDomination it also adds them to every allied, non-neutral player.
 */
using System;
using Seltalia.Shared;
using Random = System.Random;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof(RRewardClient))]
    public class VictoryReward : Reward
    {
        [Constant]
        [ExpectedSceneChanged]
        [Persist]
        [Synch]
        private float victoryPointsKingOfTheHill = 0;

        [Constant]
        [ExpectedSceneChanged]
        [Persist]
        [Synch]
        private float victoryPointsDomination = 1;

        /// <summary>
        /// Only KingOfTheHill, Domination and TeamDomination award points; every other mode gives 0.
        /// </summary>
        public override float Points
        {
            get
            {
                // KingOfTheHill defaults to 0, so in that mode nothing is paid and no popup
                // appears unless the value is configured.
                if (Internal.Server.NetworkServer.Instance.CurrentGameMode == GameMode.KingOfTheHill)
                {
                    return victoryPointsKingOfTheHill;
                }
                if (Internal.Server.NetworkServer.Instance.CurrentGameMode == GameMode.Domination || Internal.Server.NetworkServer.Instance.CurrentGameMode == GameMode.TeamDomination)
                {
                    return victoryPointsDomination;
                }
                else
                {
                    return 0;
                }
            }
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            this.popupText = Loca.ui_overlay_victorypoints;
        }

        protected override void GiveReward(OwnerEn to)
        {
            // Example: in TeamDomination, with three players in one alliance, the sector owner and
            // both allies each gain victoryPointsDomination, 1 by default.
            if (ServerUtils.CurrentGameMode == GameMode.TeamDeathmatch || ServerUtils.CurrentGameMode == GameMode.TeamDomination)
            {
                PlayerStats sender = ManagerComponent<PlayerStats>.GetInstance(to, false);
                // A player without stats or without an alliance gets only their own points below.
                if (sender != null && sender.Alliance != AllianceEn.None)
                {
                    foreach (var stat in World.CmpList<PlayerStats>())
                    {
                        LoggingBase<IComponent>.Assert(stat, stat.Entity.Owner != OwnerEn.Invalid, "PlayerStats has invalid owner");
                        // The sender is skipped here because it is credited once below.
                        if (stat != sender && stat.Alliance == sender.Alliance && stat.Entity.Owner != OwnerEn.Neutral)
                        {
                            stat.VicotryPoints += Points;
                        }
                    }
                }
            }

            ManagerComponent<PlayerStats>.GetInstance(to, true).VicotryPoints += Points;
        }
    }
}
