/*
 * Parameter source that reports the dungeon tier of the spawner's EnemyPlayer, read from the first
 * ThroneRoom that player owns.
 */
using System.Linq;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent ( typeof ( UnitSpawnerListByParameter ) ), EvilRequireComponent ( typeof ( UnitSpawner ) )]
	[Description ( "Use the EnemyPlayer's Dungeonlevel as a parameter source for the UnitSpawnerListByParameter" )]
	public class UnitSpawnerParameterSourceDungeonlevel : Logging, IComponent, IUnitSpawnerListParameterSource
	{
		public Entity Entity { get; private set; }

		public int GetParameter ()
		{
			OwnerEn ene = Entity.Cmp<UnitSpawner>().EnemyPlayer;
			Assert ( ene.IsHuman (), "UnitSpawner's EnemyPlayer must be a human if you want to use a UnitSpawnerParameterSourceDungeonlevel" );
			ThroneRoom thr = World.CmpList<ThroneRoom> ( ene ).FirstOrDefault ();
			Assert ( thr != null, "An enemy needs a throne room to store his dungeon level" );
			// Without a throne room, the tier falls back to 1 after the assertion.
			int dungeonLevel = thr != null ? thr.Tier : 1;
			//no match on bracket anyway (unless brackets defined with negative value), so cap it
			return dungeonLevel.Clamp ( 1, 3 );
		}
	}
}
