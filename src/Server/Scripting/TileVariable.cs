/*
 * Tile script variable that can be derived from an entity's location when the script has one.
 */
namespace Seltalia.Server.Scripting
{
	using System;
	using SeltaliaAsync.Evil;

	[ScriptVariableConvertibleFromEntity(OnlyIfScriptHasLocation = true)]
	public class TileVariable : ScriptVariable<Tile>
	{
		public TileVariable(String name, Tile value)
			: base(name, value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new TileVariable(this.Name, this.Value);
		}

		public override Tile FromEntity(Entity entity)
		{
			var loc = entity.Location;
			// An entity without a location falls back to the base conversion.
			return (loc != null) ? loc.Tile : base.FromEntity(entity);
		}
	}
}
