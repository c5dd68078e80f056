/*
 * Drives a tile-range selection that marks or unmarks tiles for digging. EvilStart subscribes
 * TileUnderMouseChanged to the hand's object-under-hand event, and EvilDestroy removes it.
 * Hovering draws a hover marker unless ModeBlocked says otherwise, and a change in hover state
 * asks the input manager to refresh the hand rune that UpdateActionVisualization sets. A finished
 * range is added to or removed from the dig manager, depending on the first tile. Mouse press and
 * release play sounds and set sageController.digging.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client {
	public class DigTileInputMode : TileRangeSelectionInputMode {
		public Color hoverColor = new Color (1, 1, 1, 0.2f);
		public Color digColor = new Color (0, 0.5f, 0, 0.3f);
		public Color richGoldColor = new Color (1, 1, 0);
		public Color crystalColor = new Color(0.18f,0.79f, 1);
		public Color previewColor = new Color (0, 0, 1, 0.6f);
		public Color cancelColor = new Color(1, 0, 0, 0.4f);
		public Color undigableColor = new Color (1, 0, 0, 0.4f);

		public Texture hoverMarker;
        public Texture digMarker;
        public Texture richGoldMarker;
        public Texture crystalMarker;
        public Texture previewMarker;
        public Texture cancelMarker;
        public Texture undigableMarker;

		public DigTileInputMode ()
		{
			floor = false;
		}

		protected override void EvilStart()
		{
			base.EvilStart();
			EvilHand.MyHand.OnObjectUnderHandChanged += TileUnderMouseChanged;
		}

		protected override void EvilDestroy()
		{
			if(EvilHand.MyHand != null)
			{
				EvilHand.MyHand.OnObjectUnderHandChanged -= TileUnderMouseChanged;
			}
			base.EvilDestroy();
		}

		/// <summary>
		/// While selecting, the layer depends on the start tile: an already marked start means the
		/// range cancels; otherwise it is a preview. Without a dig manager it is None.
		/// </summary>
		protected override MarkerLayer tileMarkerLayer {
			get {
                var digging = ManagerBehaviour<DigManagerClient>.Instance;
				if(digging == null)
					return MarkerLayer.None;
				if (digging.IsMarkedForDigging (start))
					return MarkerLayer.DigCancel;
				return MarkerLayer.DigPreview;
			}
		}

		/// <summary>
		/// A valid start tile means a range drag is in progress.
		/// </summary>
		public bool IsMarkingDigTiles { get { return start.IsValid (); } }

		/// <summary>
		/// The marked state of the first tile decides the whole range. E.g. a drag starting on a
		/// marked tile removes every tile in the range, marked or not. Adding drops tiles that can
		/// never be dug, all checked against the start tile's cloaked field.
		/// </summary>
		public override void OnAreaPicked (List<Tile> tiles)
		{
			if (tiles.Any () && !EvilHand.MyHand.IsCarryingSomething () && !EvilHand.MyHand.couldPickupObjectUnderHand) {
                var digging = ManagerBehaviour<DigManagerClient>.Instance;
				if (digging == null)
					return;

				var nbr = tiles.First ();
				if (digging.IsMarkedForDigging (nbr))
					digging.RemoveTiles (tiles);
				else {
					var tf = TileManagerClient.GetCloakedTileField(start);
					digging.AddTiles (tiles.Where (t => !t.CanNeverBeDigging(tf)).ToList ());

				}

				IdleManagerClient.ResetIdle ();
			}
		}

		/// <summary>
		/// Uses the cancel marker for every tile when the start tile is marked and the undigable
		/// marker for tiles that can never be dug. Every other tile gets the preview marker.
		/// </summary>
		protected override TileMarkerInfo GetTileMarkerInfo (Tile tile)
		{
            var digging = ManagerBehaviour<DigManagerClient>.Instance;
			if (digging == null)
				return default(TileMarkerInfo);

			if (digging.IsMarkedForDigging(start))
			{
				return new TileMarkerInfo(MarkerLayer.DigCancel, cancelMarker, cancelColor);
			}

			if(tile.CanNeverBeDigging(TileManagerClient.GetCloakedTileField(tile))) {
				return new TileMarkerInfo(MarkerLayer.DigPreview, undigableMarker, undigableColor);
			}

			TileManagerClient tm = TileManagerClient.GetTileManager(tile);
			if (tm != null) {
				TileFieldAccess tf = tm.CloakedTileField;
				if (tf != null) {
					WallType wallType = tf.GetWallType(tile);
					if(wallType == WallType.Solid || wallType == WallType.InSolid)
					{
						return new TileMarkerInfo(MarkerLayer.DigPreview, previewMarker, previewColor);
					}
				}
			}

			return new TileMarkerInfo(MarkerLayer.DigPreview, previewMarker, previewColor);
		}

		/// <summary>
		/// Only valid, not yet dug tiles with a known cloaked field can be picked.
		/// </summary>
		protected override bool IsTilePickable (Tile tile)
		{
			var tf = TileManagerClient.GetCloakedTileField(tile);
			return tf != null && tile.IsValid () && !tf.IsDigged (tile);
		}

		/// <summary>
		/// Blocks when the hand holds or could pick up something, when the tile is dug or has no
		/// field, when digging is blocked globally, or while any of four other modes is active.
		/// </summary>
		bool ModeBlocked(Tile tile, TileFieldAccess tf) {
			if (EvilHand.MyHand.IsCarryingSomething() || EvilHand.MyHand.couldPickupObjectUnderHand) {
				return true;
			}

			if (tf == null || tf.IsDigged(tile))
				return true;

			var inputManager = EvilInputManager.instance;
		
			if (inputManager.blockDigging) {
				return true;
			}

			var slabbingMode = inputManager.Get<BuildRoomMode>();
			if (slabbingMode != null && slabbingMode.isActive)
				return true;

			var gimmickMode = inputManager.Get<BuildGimmickInputMode> ();
			if (gimmickMode != null && gimmickMode.isActive)
				return true;

			var fillTileMode = inputManager.Get<FillTileInputMode> ();
			if (fillTileMode != null && fillTileMode.isActive)
				return true;

			var skillCastMode = inputManager.Get<SkillCastMode>();
			if (skillCastMode != null && skillCastMode.isActive)
				return true;

			return false;
		}


		/// <summary>
		/// Whether this mode currently shows a hover marker; only a change of this value triggers
		/// UpdateEvilHandMode.
		/// </summary>
		private bool wasTileHovered;

		public bool IsTileHovered { get { return wasTileHovered; } }

		protected override void TileUnderMouseChanged()
		{
			var tf = TileManagerClient.GetCloakedTileField(tileUnderMouse);

			// For an inactive mode or a tile owned by someone else, it returns before the hover
			// layer is cleared, so the existing hover markers remain.
			if (!isActive || TileManagerClient.GetTileManagerOwner(tileUnderMouse) != OwnerClient.Myself)
				return;

			TileMarkerManagerClient.UnmarkTiles(MarkerLayer.Hover);

			if (!ModeBlocked(tileUnderMouse, tf))
			{
				if(tileUnderMouse.CanNeverBeDigging(tf))
				{
					TileMarkerManagerClient.MarkTile(tileUnderMouse, MarkerLayer.Hover, undigableMarker, undigableColor);
				} else {
					TileMarkerManagerClient.MarkTile(tileUnderMouse, MarkerLayer.Hover, hoverMarker, hoverColor);
				}

				if (!wasTileHovered)
				{
					wasTileHovered = true;
					EvilInputManager.instance.UpdateEvilHandMode();
				}

			}
			else if (wasTileHovered)
			{
				// Removes the hover marker at the base class's currentTile before reporting that
				// the hover ended.
				TileMarkerManagerClient.UnmarkTile(currentTile, MarkerLayer.Hover);
				wasTileHovered = false;
				EvilInputManager.instance.UpdateEvilHandMode();
			}

			base.TileUnderMouseChanged();
		}

		public override void OnModeActiveChanged(bool modeActive)
		{
			base.OnModeActiveChanged(modeActive);

			// Leaving the mode clears the digging flag, so the sage does not stay in the digging
			// state.
			if(!modeActive && EvilHand.MyHand != null && EvilHand.MyHand.sageController != null)
			{
				EvilHand.MyHand.sageController.digging = false;
			}
		}

		public override InputResult MouseButtonDown (MouseEventArgs e)
		{
			// The base handler runs first so that a press which sets start is already seen by the
			// check below.
			var res = base.MouseButtonDown(e);
			if (start.IsValid() && e.Left && !EvilHand.MyHand.IsCarryingSomething() && !EvilHand.MyHand.couldPickupObjectUnderHand) {
				SoundManager.PlaySound(gameObject, "wall_select");
				EvilHand.MyHand.sageController.digging = true;
			}
			return res;
		}

		public override InputResult MouseButtonUp (MouseEventArgs e)
		{
			if (start.IsValid () && e.Left && !EvilHand.MyHand.IsCarryingSomething () && !EvilHand.MyHand.couldPickupObjectUnderHand)  {
				SoundManager.PlaySound(gameObject, "wall_selection_end");
			}

			// Cleared on any button release, not only on the left one.
			EvilHand.MyHand.sageController.digging = false;
			return base.MouseButtonUp (e);
		}

		public override InputResult UpdateActionVisualization ()
		{
			// Shows the dig rune while hovering a diggable tile or dragging a range, and claims
			// the visualization with Completed.
			if (wasTileHovered || IsMarkingDigTiles) {
				EvilHand.MyHand.SetRune (EvilHandRunes.Dig);
				return InputResult.Completed;
			}
			return InputResult.Nothing;
		}
	}
}
