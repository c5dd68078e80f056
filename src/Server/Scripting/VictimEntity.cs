/*
 * Entity variable always named VictimEntity; Clone keeps both name and value.
 */
namespace Seltalia.Server.Scripting
{
	using Shared;

	public class VictimEntity : EntityVariable
	{
		public VictimEntity(Entity value)
			: base("VictimEntity", value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new VictimEntity(this.Value);
		}
	}
}
