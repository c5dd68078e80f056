/*
 * Returns whether the tile held by a tile variable is contained in the configured tile area, or
 * with isInside false whether it lies outside that area.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Variable")]
    public class IsTileInTileArea : ScriptCondition
    {
        [Persist]
        [NoAllowNull]
        private TileVariable tile;

        [Persist]
        [NoAllowNull]
        private TileArea tileArea;

        [Persist]
        private bool isInside = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            return !this.isInside ^ this.tileArea.Contains(this.tile.GetValue(variableContainer));
        }
    }
}
