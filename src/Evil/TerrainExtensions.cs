using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Evil
{
	public static class TerrainExtensions
	{
		/// <summary>
		/// Maps a heightmap sample index to world space, then to a tile.
		/// </summary>
		public static Tile HeightSampleToTile(
			this Terrain terrain,
			int sampleX,
			int sampleY
		)
		{
			var data = terrain.terrainData;
			// scale and translate float[,] sampling X and Y values into world coordinates
			Vector4 instanceScaleTranslate = new Vector4(
				data.size.x / (data.heightmapWidth - 1),
				data.size.z / (data.heightmapHeight - 1),
				terrain.transform.position.x,
				terrain.transform.position.z
			);
			// these world pos are the heightfield sampling points.
			Vector3 pos = new Vector3(
				sampleX * instanceScaleTranslate.x + instanceScaleTranslate.z,
				0,
				sampleY * instanceScaleTranslate.y + instanceScaleTranslate.w
			);
			
			return pos.ToTile();
		}
	}
}
