/*
 * Paints rooms of a chosen type over a dragged range of dug floor tiles, or removes rooms and
 * gimmicks when no room type is set. The base selection mode handles dragging and calls back into
 * OnTileSelectionChange, GetTileMarkerInfo and OnAreaPicked. These work out per-tile markers, the
 * gold cost and the final server request. Gold changes re-run the marker and cost logic, so the
 * cost display and the affordable tiles follow the player's gold. While the mode is active, tile
 * digging is switched off and the sage controller is told about painting and gimmick removal.
 * Static RPC targets play the build particle and sound on tiles the server reports.
 */
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using UnityEngine;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class BuildRoomMode : TileRangeSelectionInputMode
    {
        [System.NonSerialized]
        public Template RoomType;

        [System.NonSerialized]
        public float CostPerTile;

        public Color buildColor    = new Color(0, 0, 1, 0.3f);
        public Color removeColor   = new Color(1, 0, 0, 0.4f);

        [SerializeField]
        public ParticleSystem roomBuildEffect;

        [System.NonSerialized]
        private ParticleCache roomBuildEffectCache;

        [System.NonSerialized]
        GameObject removeGimmick;
        public Texture removeMarker;

        /// <summary>
        /// Setting a new value resets the old gimmick to white, tints the new one with removeColor
        /// and tells the sage controller whether removal is armed. Setting the same value again
        /// does nothing.
        /// </summary>
        GameObject RemoveGimmick
        {
            get
            {
                return this.removeGimmick;
            }
            set
            {
                if (this.removeGimmick == value)
                {
                    return;
                }

                if (this.removeGimmick != null)
                {
                    this.removeGimmick.SetRenderersColorAllMaterials(Color.white);
                }

                this.removeGimmick = value;

                if (this.removeGimmick != null)
                {
                    this.removeGimmick.SetRenderersColorAllMaterials(this.removeColor);
                }

                if (EvilHand.MyHand != null && EvilHand.MyHand.sageController != null)
                {
                    EvilHand.MyHand.sageController.removeGimmick = value != null;
                }
            }
        }

        protected override Tile tileUnderMouse
        {
            get
            {
                return Picking.instance.tileFloorUnderMouse;
            }
        }


        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            if (this.roomBuildEffect != null)
            {
                CreateParticleCache(null);
            }
        }

        protected override void OnEvilDisable()
        {
            DestroyParticleCache();

            base.OnEvilDisable();
        }

        /// <summary>
        /// Sets base-class options so that selection targets floor tiles and every tile in the
        /// selection is recoloured.
        /// </summary>
        public BuildRoomMode()
            : base()
        {
            this.floor = true;
            this.recolorEverything = true;
        }

        protected override void EvilStart()
        {
            base.EvilStart();

            var playerStats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Myself);

            if (playerStats != null)
            {
                // Refreshes cost markers whenever gold changes, for as long as the component
                // lives; GoldChanged itself does nothing while the mode is inactive.
                playerStats.OnGoldOrManaChanged += this.GoldChanged;
            }
        }

        protected override void EvilDestroy()
        {
            var playerStats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Myself, false);

            if (playerStats != null)
            {
                playerStats.OnGoldOrManaChanged -= this.GoldChanged;
            }

            base.EvilDestroy();
        }

        /// <summary>
        /// Finds or creates a named temp object with a ParticleCache. If that cache already has
        /// another prefab, it retries under a name with this prefab's instance id, so caches for
        /// different effects stay apart.
        /// </summary>
        private void CreateParticleCache(string prefix)
        {
            var gameObject = GameObjectUtil.GetOrCreateTemp("BuildRoomMode_ParticleCache" + prefix);
            this.roomBuildEffectCache = gameObject.GetOrAddComponent<ParticleCache>();

            if (this.roomBuildEffectCache.Prefab != this.roomBuildEffect.gameObject && this.roomBuildEffectCache.Prefab != null)
            {
                CreateParticleCache("-" + this.roomBuildEffect.gameObject.GetInstanceID());
            }
            else
            {
                this.roomBuildEffectCache.SetPrefab(this.roomBuildEffect.gameObject);
            }
        }

        private void DestroyParticleCache()
        {
            if (this.roomBuildEffectCache && this.roomBuildEffectCache.gameObject)
            {
                DestroyImmediate(this.roomBuildEffectCache.gameObject);
            }

            this.roomBuildEffectCache = null;
        }

        private void GoldChanged()
        {
            if (this.isActive)
            {
                OnTileSelectionChange(this.currentSelection);
            }
        }

        /// <summary>
        /// Counts only tiles without a room, because painting an existing room tile costs nothing.
        /// For example, CostPerTile 10 over 5 tiles, 2 of which already have rooms, gives 30.
        /// </summary>
        public float CalculateBuildCosts(IEnumerable<Tile> tiles)
        {
            if (this.CostPerTile == 0)
            {
                return 0;
            }

            return this.CostPerTile * tiles.Count(t => RoomClient.Get(t) == null);
        }

        protected override MarkerLayer tileMarkerLayer
        {
            get
            {
                return MarkerLayer.Room;
            }
        }

        /// <summary>
        /// Sends removal or creation for the finished drag, clears the cost text and redraws the
        /// hover marker on the dug tile under the mouse.
        /// </summary>
        public override void OnAreaPicked(List<Tile> tiles)
        {
            if (this.RoomType == null)
            {
                RRoom.RemoveRoom(tiles);
            }
            else
            {
                CreateRoomOnServer(tiles);
            }

            IdleManagerClient.ResetIdle();

            EvilHandText.Clear();

            var tileField = TileManagerClient.GetCloakedTileField(this.tileUnderMouse);

            if (tileField != null && tileField.IsDigged(this.tileUnderMouse))
            {
                var info = GetTileMarkerInfo(this.tileUnderMouse);
                TileMarkerManagerClient.MarkTile(this.tileUnderMouse, MarkerLayer.Hover, info.Texture, removeColor);
            }
        }

        private void CreateRoomOnServer(List<Tile> tiles)
        {
            // Drops tiles that already have a room; this changes the caller's list.
            tiles.RemoveAll(t => RoomClient.Get(t) != null);

            if (this.CostPerTile > 0 && tiles.Count > 0)
            {
                var gold = ManagerBehaviour<PlayerStatsClient>.Instance.Gold;
                // Keeps only as many tiles, in selection order, as gold covers. For example, 25
                // gold at 10 per tile leaves the first 2 of 5 tiles; fewer than one tile's worth
                // leaves none and shows the popup.
                var buildable = (int)(gold / CostPerTile);

                if (tiles.Count > buildable)
                {
                    tiles.RemoveRange(buildable, tiles.Count - buildable);
                }

                if (tiles.Count == 0)
                {
                    Popup.Add(Loca.not_enough_gold);

                    return;
                }
            }

            RRoom.CreateOrAdd(this.RoomType.ToString(), tiles);
        }

        /// <summary>
        /// Checks whether the room type given by the prefab's RoomClient may not be placed on t.
        /// Any type other than a library is blocked on a mana crystal's tile. Every type is blocked
        /// when any of the eight neighbours belongs to a throne room, or when a gimmick is found on
        /// the tile.
        /// </summary>
        private bool TileBlocked(Tile t, RoomClient room)
        {
            if (room is LibraryClient == false)
            {
                for (int i = 0; i < ManaCrystalClient.ManaCrystals.Count; i++)
                {
                    if (t == ManaCrystalClient.ManaCrystals[i].transform.position.ToTile())
                    {
                        return true;
                    }
                }
            }

            var gt = TileExtensionsClient.EightNeighbours(t);

            for (int i = 0; i < gt.Length; i++)
            {
                Tile tile = gt[i];

                if (RoomClient.Get(tile) is ThroneRoomClient)
                {
                    return true;
                }
            }

            var gimmick = GimmickClient.FindByTile(t, true);

            if (gimmick != null)
            {
                return true;
            }

            return false;
        }

        [RPCTarget]
        public static void RPlayRoomBuildEffectOneTile(Tile tile)
        {
            var input = EvilInputManager.instance.Get<BuildRoomMode>();

            input.PlayRoomBuildEffect(tile);
            Seltalia.Client.SoundManager.PlaySoundAt(tile.GetCenterVec3(), "room_tile_painted");
        }

        [RPCTarget]
        public static void RPlayRoomBuildEffect(Tile[] tiles)
        {
            var input = EvilInputManager.instance.Get<BuildRoomMode>();

            for (int i = 0; i < tiles.Length; i++)
			{
                input.PlayRoomBuildEffect(tiles[i]);
                Seltalia.Client.SoundManager.PlaySoundAt(tiles[i].GetCenterVec3(), "room_tile_painted");
            }
        }

        /// <summary>
        /// Does nothing when no effect prefab is assigned, because the cache is only created in
        /// that case.
        /// </summary>
        private void PlayRoomBuildEffect(Tile tile)
        {
            if (this.roomBuildEffect == null)
            {
                return;
            }

            this.roomBuildEffectCache.SpawnNonLooped(tile.Center.ToVector3Ground(), Quaternion.identity);
        }

        public void ClearSelection()
        {
            this.currentSelection.Clear();
        }

        /// <summary>
        /// Starts from the removal marker and colour. A room type whose prefab has a RoomClient, on
        /// an unblocked tile, gets the room's marker: buildColor on free tiles and removeColor on
        /// tiles that already have a room. Without a room prefab, tiles marked for filling move to
        /// the FillCancel layer.
        /// </summary>
        protected override TileMarkerInfo GetTileMarkerInfo(Tile tile)
        {
            var result = new TileMarkerInfo();
            result.Layer = MarkerLayer.Room;
            result.Texture = removeMarker;
            result.Color = removeColor;

            var prefab = this.RoomType == null ? null : this.RoomType.ClientPrefab;

            if (prefab != null)
            {
                var roomClient = prefab.GetComponent<RoomClient>();

                if (roomClient != null && TileBlocked(tile, roomClient) == false)
                {
                    result.Texture = roomClient.markerTexture;
                    result.Color = RoomClient.Get(tile) == null ? this.buildColor : removeColor;

                    if (this.CostPerTile > 0 && this.currentSelection != null)
                    {
                        var gold = ManagerBehaviour<PlayerStatsClient>.Instance.Gold;

                        // The per-tile check runs only when the whole selection, counted as at
                        // least one tile, costs more than the player's gold.
                        if (System.Math.Max(1, this.currentSelection.Count) * this.CostPerTile > gold)
                        {
                            var buildable = 0;

                            // Counts free tiles before this one in the selection, matching the
                            // first-N trimming in CreateRoomOnServer. For example, with cost 10,
                            // gold 25 and four free tiles, the third tile needs 3*10 = 30 > 25 and
                            // turns red, while the first two stay blue.
                            for (int i = 0; i < this.currentSelection.Count; i++)
                            {
                                if (this.currentSelection[i] == tile)
                                {
                                    break;
                                }

                                if (RoomClient.Get(this.currentSelection[i]) == null)
                                {
                                    buildable++;
                                }
                            }

                            if (this.CostPerTile * (buildable + 1) > gold)
                            {
                                result.Color = removeColor;
                            }
                        }
                    }
                }
            }
            else
            {
				var digManager = ManagerBehaviour<DigManagerClient>.Instance;

				if (digManager != null && digManager.IsMarkedForFilling(tile))
				{
					result.Layer = MarkerLayer.FillCancel;
				}
			}

            return result;
        }

        public override InputResult MouseButtonDown(MouseEventArgs e)
        {
            if (e.Right)
            {
                // A right click ends the mode only when no drag is in progress; during a drag the
                // mode stays active.
                this.isActive = IsDragging;

                if (!this.isActive)
                {
                    SoundManager.PlaySound(null, "ui_end_mode");
                }

                return InputResult.Completed;
            }

            // A left click over an armed gimmick removes it instead of starting a selection, and
            // clears the highlight first.
            if (e.Left && RemoveGimmick)
            {
                SoundManager.PlaySound(RemoveGimmick, "remove_gimmick");
                this.RemoveGimmick = null;

                RRoom.RemoveGimmick(this.currentTile);

                return InputResult.Completed;
            }

            return base.MouseButtonDown(e);
        }

        public override InputResult MouseButtonUp(MouseEventArgs e)
        {
            if (e.Left)
            {
                // Filling-cancel markers exist only while a selection is shown, so they are
                // cleared when the left button is released.
                TileMarkerManagerClient.UnmarkTiles(MarkerLayer.FillCancel, true, true);
            }

            return base.MouseButtonUp(e);
        }

        public override void OnModeActiveChanged(bool modeActive)
        {
            base.OnModeActiveChanged(modeActive);

            if (modeActive)
            {
                // This subscription is added and removed together with activation, next to the
                // lifetime subscription made in EvilStart.
                ManagerBehaviour<PlayerStatsClient>.Instance.OnGoldOrManaChanged += OnGoldChanged;
            }
            else
            {
                ManagerBehaviour<PlayerStatsClient>.Instance.OnGoldOrManaChanged -= OnGoldChanged;
            }

            // disable tile digging mode during room build mode
            EvilInputManager.instance.Get<DigTileInputMode>().isActive = !modeActive;

            this.RemoveGimmick = null;

            if (EvilHand.MyHand != null && EvilHand.MyHand.sageController != null)
            {
                EvilHand.MyHand.sageController.roomPaint = modeActive;
            }

            if (modeActive)
            {
                // Redraws markers for the selection kept from before, since they are removed when
                // the mode deactivates.
                foreach (var tile in currentSelection)
                {
                    var info = GetTileMarkerInfo(tile);
                    TileMarkerManagerClient.MarkTile(tile, info.Layer, info.Texture, info.Color);
                }

                TileUnderMouseChanged();
            }
            else
            {
                EvilHandText.Clear();
                TileMarkerManagerClient.UnmarkTiles(MarkerLayer.Room, true, true);
                TileMarkerManagerClient.UnmarkTiles(MarkerLayer.FillCancel, true, true);
            }
        }

        private void OnGoldChanged()
        {
            OnTileSelectionChange(this.currentSelection);
            TileUnderMouseChanged();
        }

        protected override void TileUnderMouseChanged()
        {
            // Ignores tiles outside the local player's own tile manager. The old hover marker at
            // currentTile is removed before the base class updates the hover state.
            if (!this.isActive || TileManagerClient.GetTileManagerOwner(this.tileUnderMouse) != OwnerClient.Myself)
            {
                return;
            }

            TileMarkerManagerClient.UnmarkTile(this.currentTile, MarkerLayer.Hover);
            var tileField = TileManagerClient.GetCloakedTileField(this.tileUnderMouse);

            if (tileField != null && tileField.IsDigged(this.tileUnderMouse))
            {
                var gimmick = GimmickClient.FindByTile(this.tileUnderMouse);

                // In removal mode, a gimmick on the hovered tile is highlighted in place of a
                // hover marker.
                if (gimmick != null && this.RoomType == null)
                {
                    RemoveGimmick = gimmick.gameObject;
                }
                else
                {
                    RemoveGimmick = null;

                    var info = GetTileMarkerInfo(this.tileUnderMouse);
                    TileMarkerManagerClient.MarkTile(this.tileUnderMouse, MarkerLayer.Hover, info.Texture, info.Color);
                }
            }

            base.TileUnderMouseChanged();
        }

        /// <summary>
        /// Shows the cost of the current selection next to the hand. The text is red when gold is
        /// short and empty when the cost is zero.
        /// </summary>
        protected override void OnTileSelectionChange(List<Tile> tiles)
        {
            base.OnTileSelectionChange(tiles);
            var cost = CalculateBuildCosts(tiles);
            string costText = null;

            if (cost != 0)
            {
                bool rich = ManagerBehaviour<PlayerStatsClient>.Instance.Gold >= cost;

                costText = "";
                costText += cost;

                if (cost > 0 && rich == false)
                {
                    string errorColor = ConstantsClient.Instance.ColorRedError.ToUIColor();
                    // Wraps the number in a rich-text colour tag from the error colour and closes
                    // it with the matching end tag.
                    costText = errorColor + costText + "</color>";
                }
            }

            EvilHandText.SetGoldText(costText);
        }

        /// <summary>
        /// Shows the room type's rune on the hand, or the demolish rune when no room type with a
        /// RoomClient prefab is set.
        /// </summary>
        public override InputResult UpdateActionVisualization()
        {
            var prefab = this.RoomType == null ? null : this.RoomType.ClientPrefab;

            if (prefab != null)
            {
                var roomClient = prefab.GetComponent<RoomClient>();

                if (roomClient != null)
                {
                    EvilHand.MyHand.SetRune(roomClient.rune);

                    return InputResult.Completed;
                }
            }

            EvilHand.MyHand.SetRune(EvilHandRunes.Demolish);

            return InputResult.Completed;
        }
    }
}
