/*
 * Asks the dig manager of the configured player whether the tile in a tile variable is marked for
 * digging. With isMarkedForDigging false, the answer is inverted.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Tutorial")]
    public class IsTileMarkedForDigging : ScriptCondition
    {
        [Persist]
        [Constant]
        private OwnerEn player;

        [NoAllowNull]
        [Persist]
        private TileVariable tile;

        [Persist]
        [Constant]
        private bool isMarkedForDigging = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            return !this.isMarkedForDigging ^ ManagerComponent<DigManager>.GetInstance(this.player).IsMarkedForDigging(this.tile.GetValue(variableContainer));
        }
    }
}
