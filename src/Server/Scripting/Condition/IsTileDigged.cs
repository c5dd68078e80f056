/*
 * Reads a tile variable and returns whether the tile is cloak-digged, or whether it is not
 * cloak-digged when digged is false, which is the default.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Tile")]
    public class IsTileDigged : ScriptCondition
    {
        [NoAllowNull]
        [Persist]
        private TileVariable tile;

        [Persist]
        [Constant]
        private bool digged;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            SeltaliaAsync.Evil.Tile tilei = this.tile.GetValue(variableContainer);
            return !this.digged ^ tilei.IsCloakDigged();
        }
    }
}
