/*
 * MissionGoal variable always named TriggeringMissionGoal; its constructor takes only the value,
 * and Clone keeps the name.
 */
namespace Seltalia.Server.Scripting
{
	using Shared;

	public class TriggeringMissionGoal : ScriptVariable<MissionGoal>
	{
		public TriggeringMissionGoal(MissionGoal value)
			: base("TriggeringMissionGoal", value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new TriggeringMissionGoal(this.Value);
		}
	}
}
