using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using Seltalia.Client;

namespace Seltalia.Evil
{	
	public static class TerrainDataExtensions
	{
		/// <summary>
		/// Swaps the axes. An [a,b] array becomes [b,a] with result[i,j] equal to source[j,i].
		/// </summary>
		private static float[,] Transpose(
			float[,] floatarray
		)
		{
			int x = floatarray.GetLength(0);
			int y = floatarray.GetLength(1);

			float[,] retArr = new float[y, x];

			for (int i = 0; i < y; i++)
            {
                for (int j = 0; j < x; j++)
                {
                    retArr[i, j] = floatarray[j, i];
                }
            }

            return retArr;
        }
		
		/// <summary>
		/// Heights are organized in a certain way for some reason, so we
		/// may need to do something funny sometimes
		/// </summary>
		/// <param name="terrainData">Terrain data.</param>
		/// <param name="basex">Basex.</param>
		/// <param name="basey">Basey.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public static float[,] GetNiceHeights(
			this TerrainData terrainData,
			int basex,
			int basey,
			int width,
			int height
		)
		{
			// GetHeights returns the array in [row,column] order. The transpose makes it indexed
			// by [x,y].
			float[,] result = Transpose(terrainData.GetHeights(basex, basey, width, height));
			
			// Scale and translate heights into nice range
			Vector4 niceScaleTranslate = new Vector2(terrainData.size.y, 0f);
			
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width ; x++)
					result[x,y] = result[x,y] * niceScaleTranslate.x + niceScaleTranslate.y;
			
			return result;
		}
				
		public static void SetNiceHeights(
			this TerrainData terrainData,
			int basex,
			int basey,
			float[,] heights
		)
		{
			// Transposes back to GetHeights order before converting the heights.
			float[,] result = Transpose(heights);
			
			// Scale and translate heights into nice range
			Vector4 niceScaleTranslate = new Vector2(terrainData.size.y, 0f);
			
			for (int y = 0; y < result.GetLength(1); y++)
				for (int x = 0; x < result.GetLength(0) ; x++)
					result[x,y] = (result[x,y] - niceScaleTranslate.y) / niceScaleTranslate.x;
			
			terrainData.SetHeights(basex, basey, result);
		}
		
		/// <summary>
		/// Unity 5.3 provides no direct way to access the alphamap texture for a terrain.
		/// Use the slightly non-standard (but wonderfully handy) way to access this
		/// </summary>
		/// <param name="terrainData">Terrain data.</param>
		public static Texture2D GetAlphamapTexture(
			this TerrainData terrainData,
			int index
		)
		{
			// Calls a non-public TerrainData method through reflection by name. This breaks if
			// that method is renamed.
			InternalClass cls = new InternalClass(terrainData);
			Texture2D result = cls.Call<Texture2D>("GetAlphamapTexture", index);
			result.name = "TerrainDataExternsions.GetAlphamapTexture";
			return result;
		}
	}
}
