/*
 * Draws and clears tile markers for the local player as three synchronized tile collections
 * change: tiles to dig, tiles to fill, and tiles to fill that are too close to the heart area. It
 * also sends dig and fill requests through RDigManager and RFillManager. EvilAwake copies marker
 * textures and colors from the input-mode components. Each change callback carries the same
 * SynchFrom number as its field. On the Fill layer, the illegal color wins over the normal fill
 * color.
 */
using System;
using System.Collections.Generic;
using Seltalia;
using Seltalia.Evil;
using SeltaliaAsync.Evil;
using UnityEngine;
using System.Linq;

namespace Seltalia.Client {

public class DigManagerClient : ManagerBehaviour<DigManagerClient> {

	//tiles that the client wants to dig
	[SynchFrom(16547, false)]
	private HashSet<Tile> markedForDigging;

	/// <summary>
	/// These stay at their default values unless EvilAwake finds the matching input-mode component.
	/// </summary>
	private Texture digMarker;
	private Color digColor;
	private Texture richGoldMarker;
	private Color richGoldColor;
	private Texture crystalMarker;
	private Color crystalColor;


	private Texture fillMarker;
	private Color fillColor;
	private Color fillIllegalColor;
	
	//tiles that are marked for filling, but are close to the heart area, so they will not be filled (sink downwards and disappear)
	[SynchFrom(36869, false)]
	private Tile[] markedForFillingButIllegal;
	
	[SynchFrom(42544, false)]
	private Tile[] markedForFilling;
	
	/// <summary>
	/// If either input-mode component is missing, its group of textures and colors is left at the
	/// defaults.
	/// </summary>
	protected override void EvilAwake() {
		base.EvilAwake();
		var digTileInputMode = EvilInputManager.instance.GetComponent<DigTileInputMode>();
		if (digTileInputMode != null) {
			this.digMarker = digTileInputMode.digMarker;
			this.digColor = digTileInputMode.digColor;
			this.richGoldMarker = digTileInputMode.richGoldMarker;
			this.richGoldColor = digTileInputMode.richGoldColor;
			this.crystalMarker = digTileInputMode.crystalMarker;
			this.crystalColor = digTileInputMode.crystalColor;
		}		
		var fillTileInputMode = EvilInputManager.instance.GetComponent<FillTileInputMode>();
		if (fillTileInputMode != null) {
			this.fillMarker = fillTileInputMode.fillMarker;
			this.fillColor = fillTileInputMode.fillColor;
			this.fillIllegalColor = fillTileInputMode.fillIllegalColor;
		}		
	}	
	
	
	
	//needs TileManagerClient	
	[SynchFrom(16547, false)]
	private void OnMarkedForDiggingChanged(Tile tile, CollectionChanged type) {
		// Markers are drawn only by the owning client; managers owned by others return without
		// touching any layer.
		if (GetComponent<EntityReference>().Owner != OwnerClient.Myself) {
			return;
		}		
		// The wall type picks the marker. For example, a CrystalA tile gets crystalMarker and
		// crystalColor and returns before the plain dig marker is used.
		if (type == CollectionChanged.ItemAdded) {			
			var tileManager = TileManagerClient.GetTileManager(tile);
			if (tileManager != null) {
				var tileField = tileManager.CloakedTileField;
				if (tileField != null) {
					var wallType = tileField.GetWallType(tile);
					if (wallType == WallType.RichGoldA || wallType == WallType.RichGoldB) {
						TileMarkerManagerClient.MarkTile(tile, MarkerLayer.Dig, richGoldMarker, richGoldColor);
						return;
					} else if (wallType == WallType.CrystalA) {	
						TileMarkerManagerClient.MarkTile(tile, MarkerLayer.Dig, crystalMarker, crystalColor);						
						return;
					}
				}
			}		
			// This is also reached when there is no tile manager or CloakedTileField for the tile.
			TileMarkerManagerClient.MarkTile(tile, MarkerLayer.Dig, digMarker, digColor);
		} else if (type == CollectionChanged.ItemRemoved) {	
			// One unmark clears the Dig layer, whichever of the three dig markers was drawn.
			TileMarkerManagerClient.UnmarkTile(tile, MarkerLayer.Dig);
		}
	}
	
	[SynchFrom(36869, false)]
	private void OnMarkedButIllegalForFillingChanged(Tile tile, CollectionChanged type) {
		if (GetComponent<EntityReference>().Owner != OwnerClient.Myself) {
			return;
		}
		if (type == CollectionChanged.ItemAdded) {
			// This uses the same Fill layer and texture as a normal fill mark, differing only by
			// color.
			TileMarkerManagerClient.MarkTile(tile, MarkerLayer.Fill, fillMarker, fillIllegalColor);
		} else if (type == CollectionChanged.ItemRemoved) {
			TileMarkerManagerClient.UnmarkTile(tile, MarkerLayer.Fill);
			//if this tile was marked for filling (but was unfilllable), mark it for filling again
			if (System.Array.IndexOf(markedForFilling, tile) != -1) {
				TileMarkerManagerClient.MarkTile(tile, MarkerLayer.Fill, fillMarker, fillColor);
			}
		}		
	}
	
	[SynchFrom(42544, false)]
	private void OnMarkedForFillingChanged(Tile tile, CollectionChanged type) {
		if (GetComponent<EntityReference>().Owner != OwnerClient.Myself) {
			return;
		}		
		if (type == CollectionChanged.ItemAdded) {
			//only mark for filling (yellow) if it's not already marked, ie. marked for filling but tile unfillable (red)
			if (System.Array.IndexOf(markedForFillingButIllegal, tile) == -1) {
				TileMarkerManagerClient.MarkTile(tile, MarkerLayer.Fill, fillMarker, fillColor);
			}
		} else if (type == CollectionChanged.ItemRemoved) {
			// The tile's Fill-layer marker is cleared even if it was drawn in the illegal color.
			TileMarkerManagerClient.UnmarkTile(tile, MarkerLayer.Fill);
		}		
	}
	
	//@client
	public bool IsMarkedForDigging(Tile tile) {
		// The synchronized set may still be null, so this returns false until it arrives.
		return markedForDigging != null && markedForDigging.Contains(tile);
	}
	
	public bool IsMarkedForFilling(Tile tile) {
		// Contains on this array comes from System.Linq and scans linearly.
		return markedForFilling != null && markedForFilling.Contains(tile);
	}


	//@client
	public void RemoveTiles(System.Collections.Generic.List<Tile> tiles) {
		// The local collections are not changed here; markers only update when the synchronized
		// callbacks fire.
		RDigManager.RemoveTiles(this, tiles);
	}
	
	//@client
	public void AddTiles(System.Collections.Generic.List<Tile> tiles) {						
		RDigManager.AddTiles(this, tiles);
	}
	
	//@client
	public void ToggleMarkTilesForFilling(System.Collections.Generic.List<Tile> tiles) {
		// Filling is toggled per tile rather than split into separate add and remove calls.
		RFillManager.ToggleMarkFilled(this, tiles);
	}
}
}
