/*
 * Named 32-bit integer script variable; Clone copies name and value into a new instance.
 */
namespace Seltalia.Server.Scripting
{
	using System;

	public class IntVariable : ScriptVariable<Int32>
	{
		public IntVariable(String name, Int32 value)
			: base(name, value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new IntVariable(this.Name ,this.Value);
		}
	}
}
