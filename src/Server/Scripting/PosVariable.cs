/*
 * Position script variable that can be derived from an entity's location when the script has one.
 */
namespace Seltalia.Server.Scripting
{
	using System;

	[ScriptVariableConvertibleFromEntity(OnlyIfScriptHasLocation = true)]
	public class PosVariable : ScriptVariable<Pos>
	{
		public PosVariable(String name, Pos value)
			: base(name, value)
		{
		}
		public override IScriptVariable Clone()
		{
			return new PosVariable(this.Name, this.Value);
		}

		public override Pos FromEntity(Entity entity)
		{
			var loc = entity.Location;
			// An entity without a location falls back to the base conversion.
			return (loc != null) ? loc.Position : base.FromEntity(entity);
		}
	}
}
