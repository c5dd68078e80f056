/*
 * Fires its script with a triggering tile each time the owner's treasure manager raises its
 * gold-changed event. The owner field picks which player's manager is watched, and no further
 * filtering is applied to the tiles it reports.
 */
using System.ComponentModel;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Evil Hand")]
    public class EvilHandGoldDropped : ScriptTrigger
    {
        [Persist, Constant]
        OwnerEn owner;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            TreasureManager.GetInstance(owner).OnGoldChanged.Register(OnGoldDropped);
        }

        public override void DeInit()
        {
            TreasureManager.GetInstance(owner).OnGoldChanged.Unregister(OnGoldDropped);
            base.DeInit();
        }

        void OnGoldDropped(Tile tile)
        {
            TriggeringTile triggeringTile = new TriggeringTile(tile);
            DoTrigger(triggeringTile);
        }
    }
}
