/*
 * Parameter source that reports the whole seconds the UnitSpawnerConstantInterval on the same
 * entity has been active, rounded down, so 12.9 seconds gives 12.
 */
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent ( typeof ( UnitSpawnerListByParameter ) ), EvilRequireComponent ( typeof ( UnitSpawner ) ), EvilRequireComponent ( typeof ( UnitSpawnerConstantInterval ) )]
	[Description ( "Use the time since this spawner was enabled in seconds as a parameter source for the UnitSpawnerListByParameter" )]
	public class UnitSpawnerParameterSourceEnabledTime : IComponent, IUnitSpawnerListParameterSource
	{
		public Entity Entity { get; private set; }

		public int GetParameter ()
		{
			return Entity.Cmp<UnitSpawnerConstantInterval> ().TotalTimeActive.FloorToInt ();
		}
	}
}
