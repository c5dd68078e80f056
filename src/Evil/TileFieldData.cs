using SeltaliaAsync.Evil;

namespace Seltalia.Evil
{
	/// <summary>
	/// Stores all Tiles of one Terrain in a 2D array.
	/// Unlike TileField data can be bigger than just one Terrain.
	/// </summary>
	public class TileFieldData : TileFieldAccess
	{
		/// <summary>
		/// Managed tile sets; their async counterparts are mirrored into the underlying data
		/// whenever this is set.
		/// </summary>
		TileSet[] tileSets;

		public TileFieldData(int minX, int minY, int width, int height, ref byte[] flags)
			: base(new AsyncTileFieldData(minX, minY, width, height, ref flags))
		{
		}

		public TileSet[] TileSets
		{
			get
			{
				return tileSets;
			}
			set
			{
				tileSets = value;

				AsyncTileSet[] sets = null;
				if (tileSets != null)
				{
					sets = new AsyncTileSet[tileSets.Length];
					for (int i = 0; i < tileSets.Length; i++)
					{
						var set = tileSets[i];
						// Null entries stay null in the async array, so indices match between the
						// two arrays.
						if (set != null)
						{
							sets[i] = set.dataAsync;
						}
					}
				}
				// Copy array could be avoided with this property but there
				// will be a lot more list editing happening than reads.
				_data.AsyncTileSets = sets;
			}
		}
	}
}
