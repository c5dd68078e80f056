/*
 * Parameter source that reads the global script int named by parameterVariable from the world's
 * ScriptManager.
 */
using Seltalia.Server;
using Seltalia.Server.Scripting;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent ( typeof ( UnitSpawnerListByParameter ) ), EvilRequireComponent ( typeof ( UnitSpawner ) )]
	[Description ( "Use a script int variable as a parameter source for UnitSpawnerListByParameter" )]
	public class UnitSpawnerParameterSourceScript : IComponent, IUnitSpawnerListParameterSource
	{
		public Entity Entity { get; private set; }

		[Persist, GlobalScriptVariable ( Type = typeof ( int ) )]
		string parameterVariable;

		public int GetParameter ()
		{
            ScriptManager scriptManager = World.Cmp<ScriptManager>();
            int value = scriptManager.GetValue<int> ( parameterVariable );
			// Negative values clamp to 0, so only brackets with Parameter 0 or below match them.
			return value.Clamp ( 0, int.MaxValue );
		}
	}
}
