/*
 * Keeps a server-side record of highlighted tiles, each with its highlight type and room template,
 * and sends every change to clients through RTileMarkerManagerClient. HighlightTile and
 * RemoveHighlight update the dictionary before the client call. When isNewCreated is false,
 * OnEndCreate sends the whole persisted set to clients again.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting
{
	public class TileMarkerManager : IComponent, IComponentCreationCallback
	{
		public Entity Entity { get; private set; }

		[Persist]
		private Dictionary<Tile, Pair<MarkerHighlightType, EntityTemplate>> highlightedTiles = new Dictionary<Tile, Pair<MarkerHighlightType, EntityTemplate>> ( TileComparer.Default );

		public void OnEndCreate ( bool isNewCreated )
		{
			if ( !isNewCreated )
			{
				foreach( KeyValuePair<Tile, Pair<MarkerHighlightType, EntityTemplate>> p in highlightedTiles )
				{
					RTileMarkerManagerClient.HighlightTile ( p.Key, p.Value.First, p.Value.Second );
				}
			}
		}

		public void HighlightTile ( Tile tile, MarkerHighlightType type, EntityTemplate room )
		{
			// The indexer assignment overwrites an existing entry, so highlighting a tile again
			// replaces its type and room instead of throwing.
			highlightedTiles[tile] = new Pair<MarkerHighlightType, EntityTemplate> ( type, room );
			RTileMarkerManagerClient.HighlightTile ( tile, type, room );
		}

		public void RemoveHighlight ( Tile tile )
		{
			highlightedTiles.Remove ( tile );
			RTileMarkerManagerClient.RemoveHighlight ( tile );
		}
	}
}
