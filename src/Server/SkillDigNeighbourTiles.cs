/*
 * When the skill takes effect, destroys the eight tiles around the master's tile and creates loot
 * from them, passing the master along; nothing happens if the tile has no tile manager.
 */
using Seltalia;
using SeltaliaAsync;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillDigNeighbourTiles : SkillComponent
	{
		public override void OnStartEffect()
		{
			var tile = Skill.Master.Location.Tile;
			var tileManager = tile.GetTileManager ();
			if (tileManager == null) return;

			foreach (var neighbour in tile.EightNeighbours ()) {
				tileManager.DestroyTileAndCreateLoot (Skill.Master, neighbour);
			}
		}
	}
}
