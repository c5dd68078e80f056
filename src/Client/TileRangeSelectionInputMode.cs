/*
 * Base input mode for dragging a rectangle over tiles. A left press records the start tile and
 * begins a drag. UpdateMode watches the tile under the mouse, and each change rebuilds the
 * rectangle through GetTileSelection and updates the tile markers. A left release hands the
 * selection to OnAreaPicked. Subclasses supply the marker layer and look, the floor flag and extra
 * pickability rules. Selection is limited to tiles on the start tile's manager whose dug state
 * matches floor.
 */
using System;
using System.Collections.Generic;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Client
{
    public abstract class TileRangeSelectionInputMode : InputMode
    {
        /// <summary>
        /// Tile.Invalid when no drag is in progress; many methods check it first.
        /// </summary>
        protected Tile start = Tile.Invalid;
        protected bool floor;
        /// <summary>
        /// When true, every change redraws all markers instead of updating only the difference.
        /// </summary>
        protected bool recolorEverything;
        protected Tile currentTile;
        /// <summary>
        /// currentSelection and oldSelection are swapped on each change, so the previous selection
        /// is always available for the marker diff.
        /// </summary>
        protected List<Tile> currentSelection = new List<Tile>();
        protected List<Tile> oldSelection = new List<Tile>();
        /// <summary>
        /// The tile manager of the start tile. InternIsPickable rejects tiles from any other
        /// manager while this is set.
        /// </summary>
        private TileManagerClient tileManagerCache;
        private HashSet<int> markedTilesCache = new HashSet<int>();

        protected virtual Tile tileUnderMouse
        {
            get { return Picking.instance.tileTopUnderMouse; }
        }

        public static bool IsDragging { get; protected set; }

        protected override void EvilStart()
        {
            base.EvilStart();

            ROList<TileManagerClient> tileManagers = TileManagerClient.AllTileManagers;
            for (int t = 0; t < tileManagers.Count; t++)
            {
                TileManagerClient tileManager = tileManagers[t];
                if (OwnerClient.Get(tileManager) != OwnerClient.Myself)
                {
                    continue;
                }
                // Only tile managers owned by the local player are subscribed. A dig change can
                // alter which tiles match floor, so the selection is recomputed.
                tileManager.TileDiggedStatusChange += TileDiggedStatusChanged;
            }

            if (NetworkClient.Instance != null)
            {
                NetworkClient.Instance.OnPausedGame += OnPause;
            }
        }

        protected override void EvilDestroy()
        {
            if (NetworkClient.Instance != null)
            {
                NetworkClient.Instance.OnPausedGame -= OnPause;
            }
            base.EvilDestroy();
        }

        /// <summary>
        /// Pausing cancels a running drag and removes its markers without calling OnAreaPicked.
        /// </summary>
        void OnPause(bool paused)
        {
            TileMarkerManagerClient.UnmarkTiles(tileMarkerLayer);
            start = Tile.Invalid;
            currentSelection.Clear();
            IsDragging = false;
        }

        protected abstract TileMarkerInfo GetTileMarkerInfo(Tile tile);

        protected abstract MarkerLayer tileMarkerLayer { get; }

        public void TileDiggedStatusChanged(int tileCompressed)
        {
            TileUnderMouseChanged();
        }

        public override void OnModeActiveChanged(bool modeActive)
        {
            base.OnModeActiveChanged(modeActive);
            if (!modeActive)
            {
                // Leaving the mode clears the hover markers.
                TileMarkerManagerClient.UnmarkTiles(MarkerLayer.Hover);
            }
        }

        protected virtual void TileUnderMouseChanged()
        {
            // Does nothing unless a drag began on a tile manager owned by the local player.
            if (!isActive || !start.IsValid() || TileManagerClient.GetTileManagerOwner(start) != OwnerClient.Myself)
            {
                return;
            }

            // If neither the left button nor Submit is still held, the release was missed, so the
            // drag is dropped without picking.
            if (!UnityEngine.Input.GetMouseButton(0) && !TeamUtility.IO.InputManager.GetButton("Submit"))
            {
                TileMarkerManagerClient.UnmarkTiles(tileMarkerLayer);
                start = Tile.Invalid;
                return;
            }

            //Swap current and old selection. This avoids having to copy lists around
            var old = this.oldSelection;
            this.oldSelection = this.currentSelection;
            this.currentSelection = old;

            // Refills the reused list, which now holds the stale tiles from two changes back.
            GetTileSelection(this.currentSelection, start, tileUnderMouse);

            if (recolorEverything)
            {
                TileMarkerManagerClient.UnmarkTiles(tileMarkerLayer);

                for (int i = 0; i < currentSelection.Count; i++)
                {
                    TileMarkerInfo info = GetTileMarkerInfo(currentSelection[i]);
                    TileMarkerManagerClient.MarkTile(currentSelection[i], info.Layer, info.Texture, info.Color);
                }
            }
            else
            {
                //Iterate over old selection and remove tiles that are not part of new selection anymore
                for (int i = 0; i < oldSelection.Count; i++)
                {
                    if (!currentSelection.EvilContains(oldSelection[i]))
                    {
                        TileMarkerInfo info = GetTileMarkerInfo(oldSelection[i]);
                        TileMarkerManagerClient.UnmarkTile(oldSelection[i], info.Layer);
                    }
                }

                //Do the same the other way round
                for (int i = 0; i < currentSelection.Count; i++)
                {
                    if (!oldSelection.EvilContains(currentSelection[i]))
                    {
                        TileMarkerInfo info = GetTileMarkerInfo(currentSelection[i]);
                        TileMarkerManagerClient.MarkTile(currentSelection[i], info.Layer, info.Texture, info.Color);
                    }
                }
            }

            OnTileSelectionChange(this.currentSelection);
        }

        /// <summary>
        /// Returns the tile under the mouse, or Tile.Invalid if there is none, or if
        /// invalidWhenOutside is set and the tile fails InternIsPickable.
        /// </summary>
        Tile PickTile(bool invalidWhenOutside)
        {
            if (!tileUnderMouse.IsValid())
            {
                return Tile.Invalid;
            }
            if (invalidWhenOutside && !InternIsPickable(tileUnderMouse))
            {
                return Tile.Invalid;
            }
            return tileUnderMouse;
        }

        public override InputResult MouseButtonDown(MouseEventArgs e)
        {
            // Ignored while the hand is carrying something, so a drop does not start a selection.
            if (!e.Left || EvilHand.MyHand.visualizedCarry != null)
            {
                return InputResult.Nothing;
            }

            // Cleared before picking so the previous drag's manager cannot reject the new start
            // tile.
            tileManagerCache = null;
            start = PickTile(true);

            this.currentSelection.Clear();

            if (start.IsValid())
            {
                this.tileManagerCache = TileManagerClient.GetTileManager(start);

                TileMarkerInfo info = GetTileMarkerInfo(start);
                TileMarkerManagerClient.MarkTile(start, info.Layer, info.Texture, info.Color);

                this.currentSelection.Add(start);
                IsDragging = true;
            }

            OnTileSelectionChange(this.currentSelection);

            // Reports Completed even when the start tile was not pickable and no drag began.
            return InputResult.Completed;
        }

        protected virtual void OnTileSelectionChange(List<Tile> tiles)
        {
        }

        public override InputResult MouseButtonUp(MouseEventArgs e)
        {
            // Releasing any other button cancels the drag, clears the markers and reports an empty
            // selection.
            if (!e.Left)
            {
                TileMarkerManagerClient.UnmarkTiles(tileMarkerLayer);
                start = Tile.Invalid;
                IsDragging = false;
                this.currentSelection.Clear();
                this.OnTileSelectionChange(this.currentSelection);
                return InputResult.Completed;
            }

            // A release without a valid drag only resets the dragging flag.
            if (!start.IsValid() || tileManagerCache == null)
            {
                IsDragging = false;

                return InputResult.Completed;
            }

            TileMarkerManagerClient.UnmarkTiles(tileMarkerLayer);

            if (this.currentSelection.Count > 0)
            {
                // Subclasses receive the list only when it is non-empty. It is cleared right
                // after, so they must copy any tiles they keep.
                OnAreaPicked(this.currentSelection);
            }

            start = Tile.Invalid;
            IsDragging = false;
            this.currentSelection.Clear();
            this.OnTileSelectionChange(this.currentSelection);

            return InputResult.Completed;
        }

        public abstract void OnAreaPicked(List<Tile> tiles);

        /// <summary>
        /// Fills selection with the pickable tiles in the inclusive rectangle between start and
        /// end, row by row from start's row. For start (2,5) and end (0,5), xStep is -1, zStep is
        /// forced to 1, and the tiles are (2,5), (1,5) and (0,5).
        /// </summary>
        protected void GetTileSelection(List<Tile> selection, Tile start, Tile end)
        {
            int xStep = Math.Sign(end.X - start.X);
            // A zero step would never reach the end-plus-step bound, so it is set to 1 to run that
            // axis exactly once.
            if (xStep == 0)
            {
                xStep = 1;
            }

            int zStep = Math.Sign(end.Z - start.Z);
            if (zStep == 0)
            {
                zStep = 1;
            }

            selection.Clear();
            for (int z = start.Z; z != end.Z + zStep; z += zStep)
            {
                for (int x = start.X; x != end.X + xStep; x += xStep)
                {
                    var tile = new Tile(x, z);
                    if (InternIsPickable(tile))
                    {
                        selection.Add(tile);
                    }
                }
            }
        }

        protected virtual bool IsTilePickable(Tile tile)
        {
            return true;
        }

        private bool InternIsPickable(Tile tile)
        {
            // Keeps the rectangle on the start tile's manager.
            if (tileManagerCache != null && tileManagerCache != TileManagerClient.GetTileManager(tile))
            {
                return false;
            }

            // Only tiles whose dug state equals floor can be picked.
            if (floor != tile.IsCloakDigged())
            {
                return false;
            }

            return IsTilePickable(tile);
        }

        public override void UpdateMode()
        {
            if (!isActive)
            {
                return;
            }

            // Recomputes only when the tile under the mouse changes. currentTile is updated after
            // the call.
            if (currentTile != tileUnderMouse)
            {
                TileUnderMouseChanged();
                currentTile = tileUnderMouse;
            }
        }
    }
}
