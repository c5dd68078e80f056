/*
 * Copies a terrain's heights into one of two float arrays, alternating between them so that each
 * export can be compared with the one before it, and raises events that name the tiles whose
 * samples differ. Polling runs through UpdateAlways, which the play-mode update calls. Once
 * wasChanged is set, UpdateAlways exports at most once per exportDelay, and it stops once an
 * export finds nothing new after unsetChanged has passed. Enabling exports once, hands the
 * component to BucketBaker, registers it with UpdateAlwaysCaller and raises a dependency event;
 * disabling unregisters it. Each export also publishes the world-to-UV, world-to-texel and height
 * transforms.
 */
using System;
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Seltalia.Client
{
	/// <summary>
	/// Copies the terrain's heights into double-buffered float arrays and raises events listing the tiles whose heights changed.
	/// </summary>
	// EditorUpdate is run if not playing
	[ExecuteInEditMode]
	public class TerrainHeightmapExport : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate, IUpdateAlwaysEditor
	{
		[NonSerialized] public Texture2D outputTexture;

		// Checking for changes
		[NonSerialized] float nextUpdate;
		/// <summary>
		/// Realtime deadline for the polling window. Until it passes, an export that finds no
		/// difference still leaves wasChanged set.
		/// </summary>
		[NonSerialized] float unsetChanged;
		[NonSerialized] float exportDelay = 1.0f;
		[NonSerialized] float unsetChangedDelay = 3.0f;
		/// <summary>
		/// Starts true so the first poll exports.
		/// </summary>
		[NonSerialized] bool wasChanged = true;
		/// <summary>
		/// Index, 0 or 1, of the buffer holding the newest export; the other buffer holds the
		/// previous export.
		/// </summary>
		[NonSerialized] int activeHeightBuffer;

		[NonSerialized] Terrain terrain;
		[NonSerialized] int width;
		[NonSerialized] int height;
		[NonSerialized] bool exported = false;

		/// <summary>
		/// Packs the scale in x,y and the offset in z,w, so uv = world.xz * (x,y) + (z,w). Example:
		/// a terrain 500 wide at x=100 gives x=0.002 and z=-0.2, so world x=350 maps to u=0.5.
		/// </summary>
		[NonSerialized] public Vector4 worldToUvTransform = default(Vector4);
		/// <summary>
		/// Same mapping as worldToUvTransform, with every component scaled by the heightmap
		/// resolution minus one so that it yields sample indices.
		/// </summary>
		[NonSerialized] public Vector4 worldToTexelTransform = default(Vector4);
		/// <summary>
		/// x multiplies and y is added to each sampled height; y is the terrain's world y.
		/// </summary>
		[NonSerialized] public Vector2 heightTransform = default(Vector2);

		[NonSerialized] float[][,] heightBuffers = new float[2][,];
		/// <summary>
		/// Reused for every comparison and cleared at the start of each one, so listeners only see
		/// its contents until the next export.
		/// </summary>
		[NonSerialized] HashSet<Tile> cachedChangeList = new HashSet<Tile>(TileComparer.Default);
		[NonSerialized] HeightmapChangedEventArgs cachedChangeArgs = new HeightmapChangedEventArgs();

		public class HeightmapChangedEventArgs : EventArgs
		{
			public IEnumerable<Tile> ChangedTiles;

			public HeightmapChangedEventArgs()
			{
			}

			public HeightmapChangedEventArgs(IEnumerable<Tile> tiles)
			{
				ChangedTiles = tiles;
			}
		}

		public static event EventHandler<HeightmapChangedEventArgs> OnAnyHeightChanged;
		public event EventHandler<HeightmapChangedEventArgs> onHeightChanged;

		/// <summary>
		/// Only drives UpdateAlways while the application is playing.
		/// </summary>
		void IEvilUpdate.EvilUpdate()
		{
			if (Application.isPlaying)
			{
				var updateView = true;
				UpdateAlways(ref updateView);
			}
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}

		public bool WasDepEnabled { get; private set; }

		public float[,] Heights
		{
			get
			{
				// Exports lazily on first access, so callers get filled heights even before any
				// poll has run.
				if (!exported) ExportHeightMap(out bool _);
				return heightBuffers[activeHeightBuffer];
			}
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			// Guards against registering and raising the dependency event twice.
			if (WasDepEnabled)
				return;

			WasDepEnabled = true;

			// Exports before handing the component to BucketBaker and raising the event, so the
			// heights and transforms are already filled when those run.
			if (!exported) ExportHeightMap(out bool _);

			if (BucketBaker.Instance != null)
				BucketBaker.Instance.SetDisplacement(this);

			UpdateAlwaysCaller.Register(this);

			Globals.DepInitializer.RaiseDepEvent(DepInitializer.DepEvent.TerrainHeightmapExport);
		}

		protected override void OnEvilDisable()
		{
			try
			{
				// Skips unregistering if enable never completed; the finally still runs the base
				// disable.
				if (!WasDepEnabled)
					return;

				WasDepEnabled = false;

				var continueCalling = UpdateAlwaysCaller.UnRegister(this);
			}
			finally
			{
				base.OnEvilDisable();
			}
		}

		void OnAnyHeightsChanged()
		{
			// Marks heights dirty and extends the polling window by unsetChangedDelay.
			if (!enabled) { return; }
			wasChanged = true;
			unsetChanged = Time.realtimeSinceStartup + unsetChangedDelay;
		}

		public void UpdateAlways(ref bool updateView)
		{
			CheckHeightmapChange();
		}

		void CheckHeightmapChange()
		{
			// Exports only when dirty and the throttle deadline has passed.
			if (nextUpdate <= Time.realtimeSinceStartup && wasChanged)
			{
				var exportNeeded = ExportHeightMap(out var textureChanged);
				if (exportNeeded)
				{
					// Only allow update if enough time has elapsed.
					nextUpdate = Time.realtimeSinceStartup + exportDelay;
					if (textureChanged)
					{
						// If the texture changed, extend the 'wait to update' delay as things are actively changing.
						unsetChanged = Time.realtimeSinceStartup + unsetChangedDelay;
					}
					else if (unsetChanged <= Time.realtimeSinceStartup)
					{
						// If the texture exported was the same (or just checking)
						// and no recent changes, disable further run of export.
						wasChanged = false;
					}
				}
			}
		}

		/// <summary>
		/// Returns false only when there is no Terrain or TerrainData. didChange is true when the
		/// transforms moved or any sample differs from the previous buffer.
		/// </summary>
		bool ExportHeightMap(out bool didChange)
		{
			didChange = false;

			terrain = GetComponent<Terrain>();
			if (terrain == null || terrain.terrainData == null)
				return false;

			var oldWorldToUV = worldToUvTransform;
			var oldWorldToTexel = worldToTexelTransform;
			var oldHeightMapScale = heightTransform;

			var position = terrain.transform.position;
			var heightmapScale = terrain.terrainData.heightmapScale;
			var terrainSize = terrain.terrainData.size;

			width = terrain.terrainData.heightmapWidth;
			height = terrain.terrainData.heightmapHeight;

			worldToUvTransform = new Vector4(1f / terrainSize.x, 1f / terrainSize.z, -position.x, -position.z);
			// Premultiplies the offsets by the scale, so z,w become -position/size.
			worldToUvTransform.z *= worldToUvTransform.x;
			worldToUvTransform.w *= worldToUvTransform.y;

			heightTransform = new Vector2(1f, position.y);

			worldToTexelTransform = worldToUvTransform;
			// Example: heightmapWidth 513 scales every component by 512.
			worldToTexelTransform.x *= (width - 1);
			worldToTexelTransform.y *= (height - 1);
			worldToTexelTransform.z *= (width - 1);
			worldToTexelTransform.w *= (height - 1);

			// From here on, width and height are one less than the heightmap resolution, and the
			// buffers and loops use these reduced sizes.
			width -= 1;
			height -= 1;

			DebugUtils.Assert(width == height);

			var lastBuffer = activeHeightBuffer;
			// Flips to the other buffer before grabbing, so the previous export stays intact for
			// the comparison below.
			activeHeightBuffer = (activeHeightBuffer + 1) % 2;

			GrabHeights();

			didChange = true;
			// A moved or resized terrain invalidates every tile, so no per-sample diff is made.
			if (oldWorldToUV != worldToUvTransform || oldWorldToTexel != worldToTexelTransform || oldHeightMapScale != heightTransform)
			{
				SetAllTilesChanged(ref cachedChangeArgs);
				RaiseOnHeightmapChanged(cachedChangeArgs);
			}
			else if (AnyHeightsChanged(heightBuffers[lastBuffer], heightBuffers[activeHeightBuffer], ref cachedChangeArgs))
			{
				RaiseOnHeightmapChanged(cachedChangeArgs);
			}
			else
			{
				didChange = false;
			}

			return true;
		}

		void RaiseOnHeightmapChanged(HeightmapChangedEventArgs changeEventArgs)
		{
			OnAnyHeightChanged?.Invoke(this, changeEventArgs);
			onHeightChanged?.Invoke(this, changeEventArgs);
		}

		/// <summary>
		/// Clamps a tile into the tile range that spans the terrain from its position to its
		/// position plus its size.
		/// </summary>
		Tile ClampTile(Tile t)
		{
			var terrainMin = terrain.GetPosition().ToPos();
			var terrainMax = terrain.terrainData.size.ToPos();

			var tileMin = terrainMin.ToTile();
			var tileMax = (terrainMin + terrainMax).ToTile();
			
			return new Tile(Mathf.Clamp(t.X, tileMin.X, tileMax.X), Mathf.Clamp(t.Z, tileMin.Z, tileMax.Z));
		}

		void SetAllTilesChanged(ref HeightmapChangedEventArgs e)
		{
			var terrainMin = terrain.GetPosition().ToPos();
			var terrainMax = terrain.terrainData.size.ToPos();

			var tileMin = terrainMin.ToTile();
			// The extra tile makes the range also cover the tile containing the far edge.
			var tileMax = (terrainMin + terrainMax).ToTile() + new Tile(1,1);  // Inclusive of the last tile

			e.ChangedTiles = AllTiles(tileMin, tileMax);
		}

		/// <summary>
		/// Lazily yields every tile in the rectangle, inclusive on both ends, row by row along Z.
		/// </summary>
		static IEnumerable<Tile> AllTiles(Tile start, Tile end)
		{
			Tile size = new Tile(end.X - start.X, end.Z - start.Z);

			for (int y = start.Z; y <= end.Z; y++)
			for (int x = start.X; x <= end.X; x++)
			{
				yield return new Tile(x, y);
			}
		}

		Tile GetTileForSample(int x, int y)
		{
			// Turns the sample index into uv and then inverts worldToUvTransform: world = (uv -
			// zw) / xy. Example: u=0.5 with x=0.002 and z=-0.2 gives world x=350.
			float u = (float) x / (width  - 1);
			float v = (float) y / (height - 1);
			
			Vector3 arrayPos = new Vector3(
				(u - worldToUvTransform.z) / worldToUvTransform.x,
				0,
				(v - worldToUvTransform.w) / worldToUvTransform.y);
			var pos = arrayPos.ToTile();

			return pos;
		}

		void AddTilesForSample(int x, int y, ref HashSet<Tile> tileList)
		{
			// A changed sample affects the cells on all sides, so the box spans the neighbouring
			// samples from x-1,y-1 to x+1,y+1.
			int wn = x - 1;
			int ws = y - 1;
			int we = x + 1;
			int wt = y + 1;

			Tile tileMin = GetTileForSample(wn, ws);
			Tile tileMax = GetTileForSample(we, wt);

			// Clamping keeps neighbours at the edge from adding tiles outside the terrain.
			tileMin = ClampTile(tileMin);
			tileMax = ClampTile(tileMax);

			// We take the whole box between both corners
			for (int yI = tileMin.Z; yI <= tileMax.Z; yI++)
			for (int xI = tileMin.X; xI <= tileMax.X; xI++)
			{
				tileList.Add(new Tile(xI, yI));
			}
		}
		
		bool AnyHeightsChanged(float[,] one, float[,] two, ref HeightmapChangedEventArgs e)
		{
			// Identical references, including both null, count as unchanged.
			if (one == two)
			{
				return false;
			}
			// A missing or differently sized buffer cannot be diffed, so every tile is reported.
			if (one == null || two == null)
			{
				SetAllTilesChanged(ref e);
				return true;
			}

			if (one.GetLength(0) != two.GetLength(0) || one.GetLength(1) != two.GetLength(1))
			{
				SetAllTilesChanged(ref e);
				return true;
			}

			bool valuesAreSame = false;

			cachedChangeList.Clear();

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if (one[x, y] != two[x, y])
					{
						// Each differing sample adds its tile box to the set, which removes
						// duplicates.
						AddTilesForSample(x, y, ref cachedChangeList);

						valuesAreSame = true;
					}
				}
			}

			e.ChangedTiles = cachedChangeList;

			return valuesAreSame;
		}

		/// <summary>
		/// Grab unencoded heights From a terrain into a float buffer.
		/// </summary>
		void GrabHeights()
		{
			// Reallocates only when the size changed, so repeated exports reuse the array.
			if (heightBuffers[activeHeightBuffer] == null || heightBuffers[activeHeightBuffer].GetLength(0) != width || heightBuffers[activeHeightBuffer].GetLength(1) != height)
			{
				heightBuffers[activeHeightBuffer] = new float[width, height];
			}
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// GetHeight gives height relative to the terrain; adding its world y makes the
					// stored values world heights.
					float h = terrain.terrainData.GetHeight(x, y) * heightTransform.x + heightTransform.y;
					heightBuffers[activeHeightBuffer][x, y] = h;
				}
			}
			
			exported = true;
		}


		void CreateTexture()
		{
			Destroy(outputTexture);
			// Single-channel linear texture without mipmaps, sized to the reduced sample counts;
			// the existing one is destroyed first.
			outputTexture = new Texture2D(width, height, TextureFormat.Alpha8, false, true);
			outputTexture.name = "TerrainHeightmapExport";
			outputTexture.SetHideFlags( GoodHideFlags.DontSave );
		}
	}
}
