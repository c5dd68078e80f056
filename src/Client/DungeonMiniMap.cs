/*
 * Keeps a minimap of the local player's dungeon with one texel per tile, drawn through a custom UI
 * shader that also gets ground, wall and fog-of-war textures. DependencyCheck picks the dungeon.
 * OnDepEnabled subscribes to dig, discovery and room events, fills the texture and sets up the
 * material, and OnDepDisabled undoes this. Each event redraws one texel through ChangeTile, which
 * takes world tiles.
 */
using SeltaliaAsync.Evil;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class DungeonMiniMap : MiniMap, IEvilUpdate
    {
        public Texture2D ground;
        public Texture2D wall;

        UpdateTexture dungeonMap;

        public Color GranitColor;
        public Color RichGoldColor;
        public Color GoldColor;

        InsideTerrain dungeon;
        FogOfWarDungeon fowDungeon;

        /// <summary>
        /// The material that last got the textures; EvilUpdate compares against it so a replaced
        /// material is set up once.
        /// </summary>
        Material minimapMat;

        Tile startTile;
        TileFieldAccess tileField;

        void IEvilUpdate.EvilUpdate()
        {
            // minimapMat stays null until this branch first runs, so the material is configured
            // again once fowDungeon exists, and again whenever minimap holds a different material
            // object.
            if (minimap != null && minimap.material != minimapMat && fowDungeon != null)
            {
                minimap.material.SetTexture(MaterialProperties.ground.nameId, ground);
                minimap.material.SetTexture(MaterialProperties.wall.nameId, wall);
                minimap.material.SetTexture(MaterialProperties.fogOfWar.nameId, fowDungeon.Texture);
                minimap.material.SetFloat(MaterialProperties.fogOfWarIntensity.nameId, 0.5f);
                minimapMat = minimap.material;
            }
        }

        public override EvilTerrain Terrain
        {
            get { return dungeon; }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();

            minimap.material = new Material(Shader.Find("Seltalia/Engine/UI/DungeonMiniMap"));

            Height = 4;
        }

        /// <summary>
        /// Accepts only an InsideTerrain owned by this client whose client prefab is initialized.
        /// Once dungeon is set, it keeps returning true.
        /// </summary>
        protected override bool DependencyCheck()
        {
            if (dungeon == null)
            {
                foreach (EvilTerrain ev in EvilTerrain.EvilTerrains)
                {
                    InsideTerrain it = ev as InsideTerrain;
                    if (it == null || !it.IsClientPrefabInitialized)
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
            else
            {
                return true;
            }

            return false;
        }

        public override void OnDepEnabled()
        {
            base.OnDepEnabled();

            fowDungeon = dungeon.GetComponent<FogOfWarDungeon>();

            TileManagerClient manager = dungeon.GetComponent<TileManagerClient>();
            manager.TileDiggedStatusChange += TileDigged;
            manager.TileFieldEx.internalData.onTileDiscoveredChanged += OnTileDiscovered;

            RoomClient.OnRoomTileChanged += RoomTileChanged;

            startTile = manager.Position;

            dungeonMap = UpdateTexture.Create("DungeonMiniMap", manager.Size.X, manager.Size.Z, TextureFormat.ARGB32, false);
            dungeonMap.Texture.wrapMode = TextureWrapMode.Clamp;
            dungeonMap.Texture.filterMode = FilterMode.Point;

            tileField = manager.CloakedTileField;

            // Every tile is drawn with apply false, then the texture is uploaded once.
            for (int z = 0; z < manager.Size.Z; ++z)
            {
                for (int x = 0; x < manager.Size.X; ++x)
                {
                    // ChangeTile expects world tiles, so the loop index is offset by startTile
                    // here.
                    Tile t = new Tile(x, z) + startTile;
                    ChangeTile(t, tileField.IsDigged(t), false);
                }
            }

            dungeonMap.Apply();
            minimap.texture = dungeonMap.Texture;
            minimap.material.SetTexture(MaterialProperties.ground.nameId, ground);
            minimap.material.SetTexture(MaterialProperties.wall.nameId, wall);
            minimap.material.SetTexture(MaterialProperties.fogOfWar.nameId, fowDungeon.Texture);
            minimap.material.SetFloat(MaterialProperties.fogOfWarIntensity.nameId, 0.5f);
        }

        public override void OnDepDisabled()
        {
            base.OnDepDisabled();

            // Each reference is checked before unsubscribing, so this also runs when the dungeon
            // or its tile data is already gone.
            if (dungeon != null)
            {
                TileManagerClient manager = dungeon.GetComponent<TileManagerClient>();
                if (manager != null)
                {
                    manager.TileDiggedStatusChange -= TileDigged;
                    if (manager.TileFieldEx != null && manager.TileFieldEx.internalData != null)
                    {
                        manager.TileFieldEx.internalData.onTileDiscoveredChanged -= OnTileDiscovered;
                    }
                }
            }

            // The room event is static, so without this removal it would keep calling this
            // instance's handler.
            RoomClient.OnRoomTileChanged -= RoomTileChanged;

            if (dungeonMap != null)
            {
                dungeonMap.Dispose();
                dungeonMap = null;
            }
        }

        void ChangeTile(Tile tile, bool digged, bool apply = true)
        {
            // Converts to a texel: with startTile (100, 40) and a 64 by 64 map, tile (163, 40)
            // lands on texel (63, 0) and tile (164, 40) is skipped.
            Tile mapTile = tile - startTile;

            if (mapTile.X < 0 ||
                mapTile.Z < 0 ||
                mapTile.X >= dungeonMap.width ||
                mapTile.Z >= dungeonMap.height)
            {
                return;
            }

            // Dug tiles show their room's colour, or opaque black when no room holds them. Undug
            // tiles use their wall type's colour, and any other wall type is fully transparent.
            if (digged)
            {
                RoomClient room = RoomClient.Get(tile);

                dungeonMap.SetTexel(mapTile.X, mapTile.Z, room != null ? room.RoomColor : new Color(0, 0, 0, 1));
            }
            else
            {
                switch (tileField.GetWallType(tile))
                {
                    case WallType.Gold:
                        dungeonMap.SetTexel(mapTile.X, mapTile.Z, GoldColor);
                        break;
                    case WallType.RichGold:
                        dungeonMap.SetTexel(mapTile.X, mapTile.Z, RichGoldColor);
                        break;
                    case WallType.Granit:
                        dungeonMap.SetTexel(mapTile.X, mapTile.Z, GranitColor);
                        break;
                    default:
                        dungeonMap.SetTexel(mapTile.X, mapTile.Z, new Color(0, 0, 0, 0));
                        break;
                }
            }

            if (apply)
            {
                dungeonMap.Apply();
            }
        }

        void OnTileDiscovered(object sender, AsyncTileFieldData.TileEventArgs e)
        {
            ChangeTile(e.tile, tileField.IsDigged(e.tile));
        }

        void TileDigged(int tileCompressed)
        {
            Tile t = Tile.Uncompress(tileCompressed);
            ChangeTile(t, tileField.IsDigged(t));
        }

        /// <summary>
        /// Redraws the tile as dug so the room colour shows; dig state is not checked again.
        /// </summary>
        void RoomTileChanged(RoomClient room, Tile tile)
        {
            ChangeTile(tile, true);
        }
    }
}
