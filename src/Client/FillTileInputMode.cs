/*
 * Lets the player mark dug floor tiles to be filled back in, using drag selection over floor tiles
 * under the mouse. Hovered tiles get a fill marker whose layer and colour depend on the dig
 * manager's fill marks and on whether the tile belongs to a room. The picked area goes to the dig
 * manager, which toggles the fill marks. Switching the mode on sets the hand's sage controller
 * fill flag and switches the dig mode off, and switching it off reverses both.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Client
{
    public class FillTileInputMode : TileRangeSelectionInputMode
    {
        public Texture fillMarker;
        public Color fillColor = new Color(0, 1, 0, 0.3f);
        public Color fillIllegalColor = new Color(1, 0, 0, 0.3f);

        public FillTileInputMode()
        {
            floor = true;
        }

        protected override Tile tileUnderMouse
        {
            get
            {
                return Picking.instance.tileFloorUnderMouse;
            }
        }

        public override void OnModeActiveChanged(bool modeActive)
        {
            base.OnModeActiveChanged(modeActive);
            if (EvilHand.MyHand != null && EvilHand.MyHand.sageController != null)
                EvilHand.MyHand.sageController.fillTile = modeActive;
            EvilInputManager.instance.Get<DigTileInputMode>().isActive = !modeActive;
        }

        protected override TileMarkerInfo GetTileMarkerInfo(Tile tile)
        {
            var digManager = DigManagerClient.Instance;
            if (digManager == null)
                return new TileMarkerInfo();
            // The cancel layer depends on whether `start` is already marked for filling, not on
            // the tile passed in. So when `start` is marked, every tile in the range previews as a
            // cancellation in the illegal colour.
            if (digManager.IsMarkedForFilling(start))
                return new TileMarkerInfo(MarkerLayer.FillCancel, fillMarker, fillIllegalColor);
            // A tile that belongs to a room still shows on the fill preview layer, but in the
            // illegal colour.
            if (RoomClient.Get(tile) != null)
                return new TileMarkerInfo(MarkerLayer.FillPreview, fillMarker, fillIllegalColor);
            return new TileMarkerInfo(MarkerLayer.FillPreview, fillMarker, fillColor);
        }

        /// <summary>
        /// This must match the layer choice in GetTileMarkerInfo. MouseButtonDown clears markers on
        /// this layer, so a mismatch would leave drawn markers behind.
        /// </summary>
        protected override MarkerLayer tileMarkerLayer
        {
            get
            {
                var digManager = DigManagerClient.Instance;
                if (digManager == null)
                    return MarkerLayer.None;
                if (digManager.IsMarkedForFilling(start))
                    return MarkerLayer.FillCancel;
                return MarkerLayer.FillPreview;
            }
        }

        public override void OnAreaPicked(List<Tile> tiles)
        {
            DigManagerClient.Instance.ToggleMarkTilesForFilling(tiles);
        }

        protected override void TileUnderMouseChanged()
        {
            // Only tiles owned by the local player react. For other tiles the hover mark stays
            // where it was and the base handler is not called.
            if (isActive && TileManagerClient.GetTileManagerOwner(tileUnderMouse) == OwnerClient.Myself)
            {
                TileMarkerManagerClient.UnmarkTile(currentTile, MarkerLayer.Hover);
                var cloakedTileField = TileManagerClient.GetCloakedTileField(tileUnderMouse);
                // A hover marker is drawn only on tiles that are already dug, because only those
                // can be filled.
                if (cloakedTileField != null && cloakedTileField.IsDigged(tileUnderMouse))
                {
                    var info = GetTileMarkerInfo(tileUnderMouse);
                    TileMarkerManagerClient.MarkTile(tileUnderMouse, MarkerLayer.Hover, info.Texture, info.Color);
                }
                base.TileUnderMouseChanged();
            }
        }

        public override InputResult MouseButtonDown(MouseEventArgs e)
        {
            if (e.Right)
            {
                // A right click during a drag leaves the mode active. Otherwise it switches the
                // mode off and plays the end sound. Either way, markers on the current layer are
                // removed and the click is consumed.
                isActive = TileRangeSelectionInputMode.IsDragging;
                if (!isActive)
                    SoundManager.PlaySound(null, "ui_end_mode", false);
                TileMarkerManagerClient.UnmarkTiles(tileMarkerLayer, true, true);
                return InputResult.Completed;
            }
            return base.MouseButtonDown(e);
        }

        public override InputResult UpdateActionVisualization()
        {
            EvilHand.MyHand.SetRune(EvilHandRunes.Fill);
            return InputResult.Completed;
        }
    }
}
