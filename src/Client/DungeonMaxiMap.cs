/*
 * Draws a large map of the local player's dungeon into a texture in which each tile becomes a 2 by
 * 2 grid of square blocks. The dungeon comes from DependencyCheck or from a scene search in
 * EvilAwake. EvilAwake also turns the straight, convex and concave source textures into one pixel
 * array per direction. EvilStart needs that dungeon: it sizes the texture from the tile manager,
 * subscribes to dig and discovery events, draws every tile once and hands the texture to minimap.
 * Each later event redraws one tile through ChangeTile, and EvilDestroy removes the subscriptions
 * and disposes the texture.
 */
using SeltaliaAsync.Evil;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class DungeonMaxiMap : MiniMap
    {
        public Texture2D background;

        /// <summary>
        /// Created in EvilStart and set back to null in EvilDestroy, so a non-null value also shows
        /// that the event subscriptions exist.
        /// </summary>
        UpdateTexture dungeonMap;
        InsideTerrain dungeon;
        /// <summary>
        /// World tile at the map's texel origin; ChangeTile takes tiles relative to it and adds it
        /// back before asking tileField.
        /// </summary>
        Tile startTile;
        TileFieldAccess tileField;

        public Texture2D ground;
        public Texture2D wall;
        public Texture2D straight;
        public Texture2D convex;
        public Texture2D concave;

        /// <summary>
        /// Pixel arrays built once in EvilAwake and written as whole blocks by ChangeTile; top
        /// fills undug wall blocks, bottom fills dug tiles.
        /// </summary>
        Color[] bottom;
        Color[] top;
        Color[] vertical;
        Color[] horizontal;

        /// <summary>
        /// Convex corners, used for a block whose two side neighbours are both dug; NE comes
        /// straight from convex and the other three are turned copies.
        /// </summary>
        Color[] convexNW;
        Color[] convexNE;
        Color[] convexSW;
        Color[] convexSE;

        /// <summary>
        /// Concave corners, used when only the diagonal neighbour of a block is dug; SW is the
        /// source and the other three are turned copies.
        /// </summary>
        Color[] concaveNW;
        Color[] concaveNE;
        Color[] concaveSW;
        Color[] concaveSE;

        public Color diggedColor = Color.red;
        public Color notDiggedColor = Color.gray;

        /// <summary>
        /// Texels per block side; each tile takes two blocks per axis, so a 64-tile-wide dungeon
        /// gives a texture 1280 texels wide.
        /// </summary>
        int subTileSize = 10;

        public override EvilTerrain Terrain
        {
            get { return dungeon; }
        }

        /// <summary>
        /// Accepts only an InsideTerrain owned by this client. It returns true only on the call
        /// that assigns dungeon; when dungeon is already set, or none matches, it returns false.
        /// </summary>
        protected override bool DependencyCheck()
        {
            if (dungeon == null)
            {
                foreach (EvilTerrain ev in EvilTerrain.EvilTerrains)
                {
                    InsideTerrain it = ev as InsideTerrain;
                    if (it == null)
                    {
                        continue;
                    }
                    if (OwnerClient.Get(it) == OwnerClient.Myself)
                    {
                        dungeon = it;
                        return true;
                    }
                }
            }

            return false;
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();

            // Used when DependencyCheck has not set dungeon yet; the first scene match owned by
            // this client wins.
            if (dungeon == null)
            {
                foreach (InsideTerrain it in FindObjectsOfType<InsideTerrain>())
                {
                    if (OwnerClient.Get(it) == OwnerClient.Myself)
                    {
                        dungeon = it;
                        break;
                    }
                }
            }

            Height = 4;

            top = wall.GetPixels(0);
            bottom = ground.GetPixels(0);

            horizontal = straight.GetPixels(0);
            // The index math uses height as the row stride for both arrays, so it holds for square
            // textures only. For a 10 by 10 texture, the texel at x 0, y 0 reads horizontal[9],
            // row 0 column 9, which turns the straight edge by a quarter.
            vertical = new Color[horizontal.Length];
            for (int x = 0; x < straight.width; ++x)
            {
                for (int y = 0; y < straight.height; ++y)
                {
                    vertical[y * straight.height + x] = horizontal[x * straight.height + straight.width - y - 1];

                }
            }

            convexNE = convex.GetPixels(0);
            convexSE = new Color[convexNE.Length];
            convexSW = new Color[convexNE.Length];
            convexNW = new Color[convexNE.Length];

            // SE uses the same quarter turn as vertical; SW reads row h-1-y and column w-1-x, a
            // half turn; NW is the opposite quarter turn.
            for (int x = 0; x < convex.width; ++x)
            {
                for (int y = 0; y < convex.height; ++y)
                {
                    convexSE[y * convex.height + x] = convexNE[x * convex.height + convex.width - y - 1];
                    convexSW[y * convex.height + x] = convexNE[(convex.height - y - 1) * convex.height + convex.width - x - 1];
                    convexNW[y * convex.height + x] = convexNE[(convex.width - x - 1) * convex.height + y];
                }
            }

            concaveSW = concave.GetPixels(0);
            concaveNW = new Color[concaveSW.Length];
            concaveNE = new Color[concaveSW.Length];
            concaveSE = new Color[concaveSW.Length];

            // Same three turns as the convex loop, starting from SW: NW is the quarter turn, NE
            // the half turn and SE the opposite quarter turn.
            for (int x = 0; x < concave.width; ++x)
            {
                for (int y = 0; y < concave.height; ++y)
                {
                    concaveNW[y * concave.height + x] = concaveSW[x * concave.height + concave.width - y - 1];
                    concaveNE[y * concave.height + x] = concaveSW[(concave.height - y - 1) * concave.height + concave.width - x - 1];
                    concaveSE[y * concave.height + x] = concaveSW[(concave.width - x - 1) * concave.height + y];
                }
            }
        }

        protected override void EvilStart()
        {
            base.EvilStart();

            TileManagerClient manager = dungeon.GetComponent<TileManagerClient>();
            manager.TileDiggedStatusChange += TileDigged;

            startTile = manager.Position;
            dungeonMap = UpdateTexture.Create("DungeonMaxiMap", manager.Size.X * 2 * subTileSize, manager.Size.Z * 2 * subTileSize, TextureFormat.ARGB32, false);
            dungeonMap.Texture.wrapMode = TextureWrapMode.Clamp;
            // Point filtering keeps block edges sharp, and clamping keeps edge texels from
            // wrapping to the opposite side.
            dungeonMap.Texture.filterMode = FilterMode.Point;
            manager.TileFieldEx.internalData.onTileDiscoveredChanged += this.OnTileDiscovered;
            tileField = manager.CloakedTileField;

            // Every tile is drawn with apply false and the texture is uploaded once afterwards,
            // instead of once per tile.
            for (int z = 0; z < manager.Size.Z; ++z)
            {
                for (int x = 0; x < manager.Size.X; ++x)
                {
                    Tile tile = new Tile(x, z);
                    // tile is relative to startTile for drawing, while tileField is asked about
                    // the world tile.
                    ChangeTile(tile, tileField.IsDigged(startTile + tile), false);
                }
            }

            dungeonMap.Apply();
            minimap.texture = dungeonMap.Texture;
        }

        /// <summary>
        /// The event handlers added in EvilStart are unsubscribed here, and the texture is released.
        /// </summary>
        protected override void EvilDestroy()
        {
            // dungeonMap is set only once EvilStart has run, so the handlers are removed only when
            // they were added.
            if (dungeonMap != null)
            {
                if (dungeon != null)
                {
                    TileManagerClient manager = dungeon.GetComponent<TileManagerClient>();
                    manager.TileDiggedStatusChange -= TileDigged;
                    manager.TileFieldEx.internalData.onTileDiscoveredChanged -= this.OnTileDiscovered;
                }
                dungeonMap.Dispose();
                dungeonMap = null;
            }

            base.EvilDestroy();
        }

        /// <summary>
        /// tile is relative to startTile. A dug tile gets ground in all four blocks. Otherwise each
        /// block checks the two side neighbours and the diagonal touching its corner: both sides
        /// dug gives a convex corner, only north or south gives horizontal, only east or west gives
        /// vertical, only the diagonal gives concave, and none dug leaves the wall top.
        /// </summary>
        void ChangeTile(Tile tile, bool digged, bool apply = true)
        {
            if (digged)
            {
                dungeonMap.SetTexels(tile.X * 2 * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, bottom);
                dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, bottom);
                dungeonMap.SetTexels(tile.X * 2 * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, bottom);
                dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, bottom);
            }
            else
            {
                bool south = tileField.IsDigged((startTile + tile).South);
                bool east = tileField.IsDigged((startTile + tile).East);
                bool north = tileField.IsDigged((startTile + tile).North);
                bool west = tileField.IsDigged((startTile + tile).West);
                bool sw = tileField.IsDigged((startTile + tile).SouthWest);
                bool se = tileField.IsDigged((startTile + tile).SouthEast);
                bool nw = tileField.IsDigged((startTile + tile).NorthWest);
                bool ne = tileField.IsDigged((startTile + tile).NorthEast);

                // Lower left block, at (2x, 2z) times subTileSize: for tile (3, 5) it starts at
                // texel (60, 100), and a wall tile with only its south neighbour dug gets
                // horizontal there.
                if (south && west)
                    dungeonMap.SetTexels(tile.X * 2 * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, convexSW);
                else if (south)
                    dungeonMap.SetTexels(tile.X * 2 * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, horizontal);
                else if (west)
                    dungeonMap.SetTexels(tile.X * 2 * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, vertical);
                else if (sw)
                    dungeonMap.SetTexels(tile.X * 2 * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, concaveSW);
                else
                    dungeonMap.SetTexels(tile.X * 2 * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, top);

                // Lower right block, one block further along x: for tile (3, 5) it starts at (70,
                // 100).
                if (south && east)
                    dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, convexSE);
                else if (south)
                    dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, horizontal);
                else if (east)
                    dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, vertical);
                else if (se)
                    dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, concaveSE);
                else
                    dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, tile.Z * 2 * subTileSize, subTileSize, subTileSize, top);

                // Upper left block, one block further along z: for tile (3, 5) it starts at (60,
                // 110).
                if (north && west)
                    dungeonMap.SetTexels(tile.X * 2 * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, convexNW);
                else if (north)
                    dungeonMap.SetTexels(tile.X * 2 * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, horizontal);
                else if (west)
                    dungeonMap.SetTexels(tile.X * 2 * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, vertical);
                else if (nw)
                    dungeonMap.SetTexels(tile.X * 2 * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, concaveNW);
                else
                    dungeonMap.SetTexels(tile.X * 2 * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, top);

                // Upper right block, starting at (70, 110) for tile (3, 5).
                if (north && east)
                    dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, convexNE);
                else if (north)
                    dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, horizontal);
                else if (east)
                    dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, vertical);
                else if (ne)
                    dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, concaveNE);
                else
                    dungeonMap.SetTexels((tile.X * 2 + 1) * subTileSize, (tile.Z * 2 + 1) * subTileSize, subTileSize, subTileSize, top);
            }

            if (apply)
            {
                dungeonMap.Apply();
            }
        }

        void OnTileDiscovered(object sender, AsyncTileFieldData.TileEventArgs e)
        {
            // The event carries a world tile: the relative tile picks the blocks, and the world
            // tile is what tileField is asked about.
            Tile t = e.tile;
            t -= startTile;
            ChangeTile(t, tileField.IsDigged(e.tile));
        }

        void TileDigged(int tileCompressed)
        {
            // Same conversion as OnTileDiscovered, starting from the compressed tile the event
            // passes.
            Tile tile = Tile.Uncompress(tileCompressed);
            tile -= startTile;
            ChangeTile(tile, tileField.IsDigged(Tile.Uncompress(tileCompressed)));
        }
    }
}
