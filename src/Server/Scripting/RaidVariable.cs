/*
 * Named script variable holding a Raid; marked convertible from an entity, which uses the base
 * entity-to-value conversion.
 */
namespace Seltalia.Server.Scripting
{
	using System;
	using Shared;

	[ScriptVariableConvertibleFromEntity]
	public class RaidVariable : ScriptVariable<Raid>
	{
		public RaidVariable(String name, Raid value)
			: base(name, value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new RaidVariable(this.Name, this.Value);
		}

	}
}
