/*
 * Script action that sets the digging-blocked flag on one player's PlayerStats manager to a fixed
 * value. Nothing happens when that player has no PlayerStats instance.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Player")]
    public class BlockDigInputMode : ScriptActionImmediate
    {

        [Persist, Constant]
        OwnerEn player;
        
        [Persist, Constant]
        bool blocked;

        public override void Perform (ScriptActivity parent)
        {
            var playerStats = ManagerComponent<PlayerStats>.GetInstance(player);
            if(playerStats != null) {
                playerStats.IsDiggingBlocked = blocked;
            }
        }
    }
}
