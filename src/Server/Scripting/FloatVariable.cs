/*
 * Named single-precision float script variable; Clone copies its name and value into a new
 * instance.
 */
namespace Seltalia.Server.Scripting
{
	using System;

	public class FloatVariable : ScriptVariable<Single>
	{
		public FloatVariable(String name, Single value)
			: base(name, value)
		{
		}
		public override IScriptVariable Clone()
		{
			return new FloatVariable(this.Name, this.Value);
		}

	}
}
