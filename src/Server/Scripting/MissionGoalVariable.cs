/*
 * Named script variable holding a MissionGoal; Clone builds a new variable with the same name and
 * value.
 */
namespace Seltalia.Server.Scripting
{
	using System;
	using Shared;

	public class MissionGoalVariable : ScriptVariable<MissionGoal>
	{
		public MissionGoalVariable(String name, MissionGoal value)
			: base(name, value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new MissionGoalVariable(this.Name, this.Value);
		}
	}
}
