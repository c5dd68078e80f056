/*
 * Parameter source that reports the global AI.Time in whole seconds, rounded down, so brackets
 * change as the clock passes each bracket's Parameter.
 */
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent ( typeof ( UnitSpawnerListByParameter ) ), EvilRequireComponent ( typeof ( UnitSpawner ) )]
	[Description ( "Use the global time in seconds as a parameter source for the UnitSpawnerListByParameter" )]
	public class UnitSpawnerParameterSourceTime : IComponent, IUnitSpawnerListParameterSource
	{
		public Entity Entity { get; private set; }

		public int GetParameter ()
		{
			return AI.Time.FloorToInt ();
		}
	}
}
