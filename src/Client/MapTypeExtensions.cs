/*
 * Flag tests on MapType: Is needs an exact match, while Has needs every bit of mapType set.
 */
namespace Seltalia.Client
{
	public static class MapTypeExtensions 
	{
		public static bool Is(this MapType self, MapType mapType)
		{
			return self == mapType;
		}

		public static bool Has(this MapType self, MapType mapType)
		{
			return (self & mapType) == mapType;
		}
	}
}
