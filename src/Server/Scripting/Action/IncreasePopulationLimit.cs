/*
 * Script action that raises one player's maximum focus points by exactly one, on that player's
 * ImpersonateManager instance, each time it runs.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Player")]
    public class IncreasePopulationLimit : ScriptActionImmediate
    {
        [Persist, Constant]
        OwnerEn player;

        public override void Perform (ScriptActivity parent)
        {
            var impMgr = ManagerComponent<ImpersonateManager>.GetInstance(player);
            impMgr.FocusPointsMax += 1f;
        }
    }
}
