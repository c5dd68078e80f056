// Stand-in for the Unity engine (Terrain, TerrainData, TerrainCollider and terrain prototypes): terrain data
// keeps its heights, alpha maps, trees and settings; nothing is drawn and the collider hits nothing.
namespace UnityEngine
{
	public sealed class TreeInstance
	{
		public Vector3 position;
		public float widthScale;
		public float heightScale;
		public float rotation;
		public Color32 color;
		public int prototypeIndex;
	}

	public sealed class TreePrototype
	{
		public GameObject prefab { get; set; }
	}

	public sealed class SplatPrototype
	{
		public Texture2D texture { get; set; }

		public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);

		public Vector2 tileOffset { get; set; }
	}

	public sealed class TerrainData : Object
	{
		float[,] heights = new float[33, 33];
		float[,,] alphamaps = new float[16, 16, 1];
		Vector3 terrainSize = new Vector3(1000f, 600f, 1000f);

		public Vector3 size
		{
			get { return terrainSize; }
			set { terrainSize = value; }
		}

		/// <summary>
		/// The value is taken as given and every height is reset to zero. Unity clamps it and
		/// rounds it to a power of two plus one.
		/// </summary>
		public int heightmapResolution
		{
			get { return heights.GetLength(0); }
			set { heights = new float[value, value]; }
		}

		public Vector3 heightmapScale
		{
			get { return new Vector3(size.x / (heightmapWidth - 1), size.y, size.z / (heightmapHeight - 1)); }
		}

		public int heightmapWidth
		{
			get { return heights.GetLength(1); }
		}

		public int heightmapHeight
		{
			get { return heights.GetLength(0); }
		}

		/// <summary>
		/// The value is used as given and all weights are reset. Unity clamps it to its allowed
		/// range.
		/// </summary>
		public int alphamapResolution
		{
			get { return alphamaps.GetLength(0); }
			set { alphamaps = new float[value, value, alphamapLayers]; }
		}

		public int alphamapWidth
		{
			get { return alphamaps.GetLength(1); }
		}

		public int alphamapHeight
		{
			get { return alphamaps.GetLength(0); }
		}

		public int alphamapLayers
		{
			get { return alphamaps.GetLength(2); }
		}

		public SplatPrototype[] splatPrototypes { get; set; } = new SplatPrototype[0];

		public TreeInstance[] treeInstances { get; set; } = new TreeInstance[0];

		public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];

		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			var result = new float[height, width];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					result[y, x] = heights[yBase + y, xBase + x];
				}
			}
			return result;
		}

		public void SetHeights(int xBase, int yBase, float[,] values)
		{
			for (int y = 0; y < values.GetLength(0); y++)
			{
				for (int x = 0; x < values.GetLength(1); x++)
				{
					heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
				}
			}
		}

		public float GetHeight(int x, int y)
		{
			return heights[Mathf.Clamp(y, 0, heightmapHeight - 1), Mathf.Clamp(x, 0, heightmapWidth - 1)] * size.y;
		}

		// Bilinear height in world units at the normalized position (x, y) of the terrain.
		public float GetInterpolatedHeight(float x, float y)
		{
			float fx = Mathf.Clamp01(x) * (heightmapWidth - 1), fy = Mathf.Clamp01(y) * (heightmapHeight - 1);
			int x0 = (int)fx, y0 = (int)fy;
			int x1 = Mathf.Min(x0 + 1, heightmapWidth - 1), y1 = Mathf.Min(y0 + 1, heightmapHeight - 1);
			float tx = fx - x0, ty = fy - y0;
			float top = Mathf.Lerp(heights[y0, x0], heights[y0, x1], tx);
			float bottom = Mathf.Lerp(heights[y1, x0], heights[y1, x1], tx);
			return Mathf.Lerp(top, bottom, ty) * size.y;
		}

		// As in the engine, texture i holds the weights of splat layers 4i to 4i+3 in its red, green, blue
		// and alpha channels.
		public Texture2D GetAlphamapTexture(int index)
		{
			var texture = new Texture2D(alphamapWidth, alphamapHeight, TextureFormat.ARGB32, false);
			for (int y = 0; y < alphamapHeight; y++)
			{
				for (int x = 0; x < alphamapWidth; x++)
				{
					var c = new Color();
					for (int channel = 0; channel < 4; channel++)
					{
						int layer = index * 4 + channel;
						c[channel] = layer < alphamapLayers ? alphamaps[y, x, layer] : 0f;
					}
					texture.SetPixel(x, y, c);
				}
			}
			texture.Apply();
			return texture;
		}

		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			var result = new float[height, width, alphamapLayers];
			for (int j = 0; j < height; j++)
			{
				for (int i = 0; i < width; i++)
				{
					for (int l = 0; l < alphamapLayers; l++)
					{
						result[j, i, l] = alphamaps[y + j, x + i, l];
					}
				}
			}
			return result;
		}

		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			// The layer count follows the map passed in, not splatPrototypes as it does in Unity.
			// A map with a different layer count wipes every weight outside its own rectangle.
			if (map.GetLength(2) != alphamapLayers)
			{
				alphamaps = new float[alphamapResolution, alphamapResolution, map.GetLength(2)];
			}
			for (int j = 0; j < map.GetLength(0); j++)
			{
				for (int i = 0; i < map.GetLength(1); i++)
				{
					for (int l = 0; l < map.GetLength(2); l++)
					{
						alphamaps[y + j, x + i, l] = map[j, i, l];
					}
				}
			}
		}
	}

	public sealed class Terrain : Behaviour
	{
		public enum MaterialType
		{
			BuiltInStandard = 0,
			BuiltInLegacyDiffuse = 1,
			BuiltInLegacySpecular = 2,
			Custom = 3
		}

		public TerrainData terrainData { get; set; }

		public MaterialType materialType { get; set; }

		public Material materialTemplate { get; set; }

		public float basemapDistance { get; set; } = 1000f;

		public bool castShadows { get; set; } = true;

		public bool drawTreesAndFoliage { get; set; } = true;

		public Vector3 GetPosition()
		{
			return transform.position;
		}
	}

	public sealed class TerrainCollider : Collider
	{
		public TerrainData terrainData { get; set; }
	}
}
