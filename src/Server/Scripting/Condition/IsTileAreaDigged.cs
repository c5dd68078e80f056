/*
 * Checks whether all tiles of a tile area are digged, or with digged false whether none of them
 * are. An empty area always fails. Dig state is read from the cloaked tile field of the first
 * tile.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using System.Linq;
    using Seltalia.Shared;

    [Category("Tile")]
    public class IsTileAreaDigged : ScriptCondition
    {
        [EvilRequireComponent(typeof(TileArea))]
        [Persist]
        [NoAllowNull]
        private EntityVariable tileArea;

        /// <summary>
        /// Defaults to false, so an unconfigured condition passes only when no tile in the area is
        /// digged.
        /// </summary>
        [Persist]
        [Constant]
        private bool digged;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            SeltaliaAsync.Evil.Tile[] tiles = this.tileArea.GetCmp<TileArea>(variableContainer).Tiles.ToArray();
            // An area with no tiles counts as not met for either value of digged.
            if (tiles.Length == 0)
            {
                return false;
            }

            // The field is fetched once from the first tile and then queried for every tile in the
            // area.
            SeltaliaAsync.Evil.TileFieldAccess tileField = tiles[0].GetCloakedTileField();

            bool cond = true;
            for (int i = 0; i < tiles.Length; i++)
            {
                // The result is ANDed over all tiles. Example: with digged true and tiles [digged,
                // not digged], the second tile makes cond false.
                cond &= !this.digged ^ tileField.IsDigged(tiles[i]);
            }

            return cond;
        }
    }
}
