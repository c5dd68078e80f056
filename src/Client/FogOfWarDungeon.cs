/*
 * Keeps a fog texture for a dungeon terrain, four texels per tile side, in step with which tiles
 * are discovered. On enable it fills the texture with fog, uploads it, hooks the tile-discovered
 * and tile-dug events, and replays every tile so discovered ones get cleared. Each discovery
 * clears a disc of texels through Set, which writes the blue channel and registers for an update.
 * EvilUpdate then uploads all pending writes with one Apply and unregisters.
 */
using SeltaliaAsync;
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using Seltalia.Client;
using UnityEngine;

namespace Seltalia.Client {
	public class FogOfWarDungeon : FogOfWar, IEvilUpdate
	{
		UpdateTexture fowTexture;
		public override Texture Texture {
			get {
				return fowTexture.Texture;
			}
		}

		const float FOW_INTENSITY = 0.0f;
		const int subtiles = 4;
		const int borderTiles = 1;

		TileFieldAccess tileField;
		Tile siz;
		Tile pos;
		public int tileUpdateRadius = 3;
		bool diggedSubscribed;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			tileField = GetComponent<TileManagerClient>().TileFieldEx;

			EvilTerrain t = GetComponent<EvilTerrain>();

			siz = t.GetSize();
			pos = t.GetPosition();

			// Texture size is the terrain size in tiles times four, e.g. 32 by 48 tiles gives 128
			// by 192 texels.
			fowTexture = UpdateTexture.Create("FogOfWarDungeon", siz.X*subtiles, siz.Z*subtiles, TextureFormat.ARGB32, false);
			fowTexture.Texture.wrapMode = TextureWrapMode.Clamp;

			Clear();

			WriteChanges();

			bounds = new EvilBounds();
			// The bounds span the terrain in world units, pulled in by 0.375 on each side.
			bounds.SetMinMax(new Pos(pos.X * Tile.SIZE + 0.5f * 0.75f, pos.Z * Tile.SIZE + 0.5f * 0.75f), new Pos((pos.X + siz.X) * Tile.SIZE - 0.5f * 0.75f, (pos.Z + siz.Z) * Tile.SIZE - 0.5f * 0.75f));


			GetComponent<TileManagerClient>().TileDiscovered += onTileDiscoveredChanged;
			// The dig handler is a lambda that is never removed and the flag is never reset, so it
			// is added only once; its null check keeps it idle while the component is disabled.
			if (!diggedSubscribed)
			{
				diggedSubscribed = true;
				tileField.internalData.onTileDigged += (s, args) =>
				{
					if (fowTexture != null)
						onTileDiscoveredChanged(args.tile);
				};
			}

			foreach (var tile in tileField.all)
			{
				onTileDiscoveredChanged(tile);
			}
		}

		protected override void OnEvilDisable()
		{
			GetComponent<TileManagerClient>().TileDiscovered -= onTileDiscoveredChanged;
			fowTexture.Dispose();
			fowTexture = null;

			base.OnEvilDisable();
		}

		void Clear()
		{
			for (int y = 0; y < fowTexture.height; y++)
			{
				for (int x = 0; x < fowTexture.width; x++)
				{
					Set(x + pos.X * subtiles, y + pos.Z * subtiles, true);
				}
			}
		}

		public override void UncoverAll()
		{
			for (int y = 0; y < fowTexture.height; y++)
			{
				for (int x = 0; x < fowTexture.width; x++)
				{
					Set(x + pos.X * subtiles, y + pos.Z * subtiles, false);
				}
			}
		}

		void onTileDiscoveredChanged(Tile tile)
		{
			// Undiscovered tiles return early, so this only clears fog. With radius 3 both loops
			// run from -8 to 12 subtiles and keep offsets within 12 subtiles (144 squared) of the
			// tile's first subtile.
			var alpha = !tileField.GetDiscovered(tile);

			if (alpha)
				return;

			var maxones = tileUpdateRadius*subtiles;
			var max = maxones * maxones;

			for (int x = 0 - (tileUpdateRadius - 1) * subtiles; x <= maxones; x++)
			{
				for (int y = 0 - (tileUpdateRadius - 1) * subtiles; y <= maxones; y++)
				{
					var dist = x * x + y * y;

					if (dist > max)
						continue;

					Set(tile.X * subtiles + x, tile.Z * subtiles + y, alpha);
				}
			}
		}

		public void EvilUpdate()
		{
			WriteChanges();
			UnregisterUpdate();
		}

		void WriteChanges()
		{
			fowTexture.Apply();
		}

		void Set(int subtileX, int subtileY, bool tileInFow)
		{
			int x = subtileX - pos.X * subtiles;
			int y = subtileY - pos.Z * subtiles;

			if (x < 0 || y < 0 || x >= fowTexture.width || y >= fowTexture.height)
				return;

			var color = new Color();
			color.b = tileInFow ? 0f : Alpha(subtileX, subtileY);

			SetTexel(x, y, color);
		}

		void SetTexel(int x, int y, Color c)
		{
			fowTexture.SetTexel(x, y, c);
			RegisterUpdate();
		}

		float Alpha(int subtileX, int subtileY)
		{
			// Border distance in tiles minus one, clamped to 0..1: 0.5 at 1.5 tiles, 0 within one
			// tile, 1 from two tiles on.
			var alpha = tileField.internalData.GetBorderDistance(subtileX / (float)subtiles, subtileY / (float)subtiles);
			alpha -= borderTiles;
			return Mathf.Clamp01(alpha / borderTiles);
		}

		public override bool IsPointVisible(Vector3 position)
		{
			return tileField.GetDiscovered(position.ToTile());
		}
	}
}
