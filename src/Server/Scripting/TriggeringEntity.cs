/*
 * Entity variable always named TriggeringEntity, kept by its constructor and Clone.
 */
namespace Seltalia.Server.Scripting
{
	using Shared;

	public class TriggeringEntity : EntityVariable
	{
		public TriggeringEntity(Entity value)
			: base("TriggeringEntity", value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new TriggeringEntity(this.Value);
		}
	}
}
