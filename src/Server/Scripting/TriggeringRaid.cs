/*
 * Raid variable always named TriggeringRaid, inheriting the entity conversion of RaidVariable.
 */
namespace Seltalia.Server.Scripting
{
	using Shared;

	public class TriggeringRaid : RaidVariable
	{
		public TriggeringRaid(Raid value)
			: base("TriggeringRaid", value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new TriggeringRaid(this.Value);
		}
	}
}
