/*
 * Hides an object's child renderer controllers until its tile is discovered in the cloaked tile
 * field containing it. It subscribes to that field's discovery events in EvilStart and
 * unsubscribes in EvilDestroy. A change for its own tile sets CloakHidden on every child
 * RendererController.
 */
using SeltaliaAsync.Evil;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class DungeonCloakHide : EvilBehaviour
	{
		[SerializeField, HideInInspector]
		public Tile tile = Tile.Invalid;
		
		private TileFieldAccess tileField;
		private bool isVisible = true;
		
		public bool IsVisible
		{
			get {return isVisible;}
		}
	
		protected override void EvilStart ()
		{
			// Falls back to the tile under the object when none was serialized.
			if (tile == Tile.Invalid)
			{
				tile = transform.position.ToTile ();
			}
					
			base.EvilStart ();
			// Adds a RendererController only when no FogOfWarHide child exists.
			if(GetComponentInChildren<FogOfWarHide>() == null)
			{
				this.GetOrAddComponent<RendererController>();
			}
			
			tileField = TileManagerClient.GetCloakedTileField (tile);
			if (tileField == null)
			{
				this.Warn ("DungeonCloakHide outside of all tilefields seems like a mistake");
			}
			else
			{
				tileField.internalData.onTileDiscoveredChanged += OnTileDiscoveredChanged;
			}
			
			UpdateVisualization ();
		}

		protected override void EvilDestroy ()
		{
			// Looks the field up again from the tile, so the handler is removed from the field
			// matching the current tile.
			tileField = TileManagerClient.GetCloakedTileField (tile);
			if (tileField != null)
			{
				tileField.internalData.onTileDiscoveredChanged -= OnTileDiscoveredChanged;
			}
			
			base.EvilDestroy ();
		}

		private void OnTileDiscoveredChanged (object sender, AsyncTileFieldData.TileEventArgs e)
		{
			if (e.tile == tile)
			{
				UpdateVisualization();
			}
		}
						
		private void UpdateVisualization ()
		{
			this.Assert (tile.IsValid(), "Invalid tile assigned to DungeonCloakHide");

			// Without a tile field the object counts as visible.
			var visible = tileField == null || tileField.GetDiscovered (tile);
			isVisible = visible;

			var rendererControllers = ListPool<RendererController>.Get ();
			try
			{
				GetComponentsInChildren (rendererControllers);
				
				for (int i = 0; i < rendererControllers.Count; i++)
				{
					var rc = rendererControllers[i];
					rc.CloakHidden = !isVisible;
				}
			}
			finally
			{
				ListPool<RendererController>.Free (ref rendererControllers);
			}
		}
	}
}
