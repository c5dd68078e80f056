/*
 * Named boolean script variable; Clone copies name and value into a new instance.
 */
namespace Seltalia.Server.Scripting
{
	using System;

	public class BoolVariable : ScriptVariable<Boolean>
	{
		public BoolVariable(String name, Boolean value)
			: base(name, value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new BoolVariable(this.Name, this.Value);
		}
	}
}
