/*
 * Condition that is true when the given owner's PlayerStats reports the configured current
 * faction.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Player")]
    public class ComparePlayerFaction : ScriptCondition
    {
        [PersistAttribute, Constant]
        OwnerEn owner;

        [PersistAttribute, Constant]
        PlayerFaction faction;

        public ComparePlayerFaction () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            // Any and Random are not concrete factions, so comparing against them is disallowed
            // here.
            LoggingBase<IComponent>.Assert(faction != PlayerFaction.Any && faction != PlayerFaction.Random, "You may not use faction 'Any' or 'Random' in a ComparePlayerFaction script condition.");
            PlayerStats playerStats = Seltalia.Server.ManagerComponent<PlayerStats>.GetInstance(this.owner, true);
            LoggingBase<IComponent>.Assert(playerStats != null);
            // Missing stats give false even if the asserts above do not halt execution.
            return playerStats != null && playerStats.CurrentFaction == this.faction;
        }
    }
}
