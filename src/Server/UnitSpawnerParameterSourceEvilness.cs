/*
 * Parameter source that reports the EnemyPlayer's evilness, taken from the first EvilnessManager
 * that player owns.
 */
using System.Linq;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent ( typeof ( UnitSpawnerListByParameter ) ), EvilRequireComponent ( typeof ( UnitSpawner ) )]
	[Description ( "Use the EnemyPlayer's Evilness as a parameter source for the UnitSpawnerListByParameter" )]
	public class UnitSpawnerParameterSourceEvilness : Logging, IComponent, IUnitSpawnerListParameterSource
	{
		public Entity Entity { get; private set; }

		public int GetParameter ()
		{
			OwnerEn ene = Entity.Cmp<UnitSpawner>().EnemyPlayer;
			Assert ( ene.IsHuman (), "UnitSpawner's EnemyPlayer must be a human if you want to use a UnitSpawnerParameterSourceEvilness" );
			EvilnessManager evilnessManager = World.CmpList<EvilnessManager> ( ene ).FirstOrDefault ();
			Assert ( evilnessManager != null, "A single player needs an EvilnessManager to store his evilness" );
			// A missing manager yields 0 after the assertion.
			if ( evilnessManager == null )
				return 0;
			// The value is floored and clamped at 0, so a negative evilness such as -3.5 becomes
			// 0.
			return evilnessManager.Evilness.FloorToInt ().Clamp ( 0, int.MaxValue );
		}
	}
}
