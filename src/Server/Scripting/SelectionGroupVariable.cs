namespace Seltalia.Server.Scripting
{
	using System;
	using Shared;

	/// <summary>
	/// Named script variable holding a SelectionGroup; marked convertible from an entity, so that
	/// conversion uses the base entity-to-value rule.
	/// </summary>
	[ScriptVariableConvertibleFromEntity]
	public class SelectionGroupVariable : ScriptVariable<SelectionGroup>
	{
		public SelectionGroupVariable(String name, SelectionGroup value)
			: base(name, value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new SelectionGroupVariable(this.Name, this.Value);
		}
	}
}
