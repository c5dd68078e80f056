/*
 * Tile variable always named TriggeringTile, inheriting the location-based entity conversion of
 * TileVariable.
 */
namespace Seltalia.Server.Scripting
{
	using SeltaliaAsync.Evil;

	public class TriggeringTile : TileVariable
	{
		public TriggeringTile(Tile value)
			: base("TriggeringTile", value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new TriggeringTile(this.Value);
		}
	}
}
