/*
 * Checks, through the dig manager of one player, whether every tile of a tile area that is not yet
 * digged is marked for digging. With areMarkedForDigging false, it checks that none of those tiles
 * are marked.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Tutorial")]
    public class IsTileAreaMarkedForDigging : ScriptCondition
    {
        [Persist]
        [Constant]
        private OwnerEn player;

        [Persist]
        [EvilRequireComponent(typeof(TileArea))]
        [NoAllowNull]
        private EntityVariable tileArea;

        [Persist]
        [Constant]
        private bool areMarkedForDigging = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            bool cond = true;
            var tileAreaI = this.tileArea.GetCmp<TileArea>(variableContainer);
            // A missing TileArea component or an empty area counts as not met.
            if (tileAreaI == null || tileAreaI.Count == 0)
            {
                return false;
            }

            // The dig manager is looked up per player, so marks made by other players are not
            // seen.
            var dm = ManagerComponent<DigManager>.GetInstance(this.player);
            foreach (var tile in tileAreaI.Tiles)
            {
                // Tiles that are already digged are ignored. An area that is fully digged
                // therefore passes, because cond stays true.
                if (tile.IsDigged())
                {
                    continue;
                }

                cond &= !this.areMarkedForDigging ^ dm.IsMarkedForDigging(tile);
            }

            return cond;
        }
    }
}
