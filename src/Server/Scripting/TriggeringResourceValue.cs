/*
 * Integer variable always named TriggeringResourceValue; Clone creates a new one with the same
 * value.
 */
namespace Seltalia.Server.Scripting
{
	using System;

	public class TriggeringResourceValue : IntVariable
	{
		public TriggeringResourceValue(Int32 value)
			: base("TriggeringResourceValue", value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new TriggeringResourceValue(this.Value);
		}
	}
}
