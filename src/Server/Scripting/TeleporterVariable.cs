namespace Seltalia.Server.Scripting
{
	using System;

	/// <summary>
	/// Named script variable holding a Teleport value; Clone copies its name and value into a new
	/// instance.
	/// </summary>
	public class TeleporterVariable : ScriptVariable<Teleport>
	{
		public TeleporterVariable(String name, Teleport value)
			: base(name, value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new TeleporterVariable(this.Name, this.Value);
		}
	}
}
