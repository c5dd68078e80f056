/*
 * Periodically removes the orbs it spawned earlier and spawns new random orbs at shuffled
 * RandomPerkLocation positions. OnEndCreate schedules OnRedistributePerks every RedistributeTimer
 * seconds. The spawned orbs are kept in a persisted list so the next round can destroy them.
 */
using System;
using Seltalia.Util;
using Dbg = System.Diagnostics.Debug;
using Seltalia.Shared;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Server
{
	public class RandomPerkManager : IComponent, IComponentCreationCallback, IValidatableObject
	{
		[Description("Redistribut after this amount of seconds. That means: remove all old not yet picked up perks and spawn (some) new random perks at new RandomPerkLocation")]
		[Persist]
		[Constant]
		private float RedistributeTimer = 5f * 60f;
		[Description("Max. number of orbs on the map at the same time.")]
		[Persist]
		[Constant]
		private int OrbCountMax = 4;
		[Description( "[0; 1] RandomPerkLocation fill factor. Spawn NumberOfRandomPerkLocationEntities * FillFactor orbs (but not more than OrbCountMax). Example: OrbFillFactor = 0.1 and you have 20 RandomPerkManager Entities set in the map: spawn 2 orbs.")]
		[Persist]
		[Constant]
		private float OrbFillFactor = 0.1f;
		[Hidden]
		[Persist]
		private List<Entity> spawnedOrbs = new List<Entity>();
		[Persist]
		[Constant]
		[Description("Orbs we are allowed to spawn. OnRedistributePerks will chose random items of this list...")]
		private List<EntityTemplate> SpawnableOrbs = new List<EntityTemplate>();

		public Entity Entity { get; private set; }

		public void OnEndCreate(bool isNewCreated)
		{
			LoggingBase<IComponent>.Assert(this, SpawnableOrbs.Count > 0,"RandomPerks.SpawnableOrbs does not contain any orbs we might be able to spawn. If this is intendet, tell someone to remove this assertion.");
			// Scheduled only on new creation and with a nonempty orb list.
			if(isNewCreated && SpawnableOrbs.Count>0)
				AI.Updater.AddPeriodicEvent( OnRedistributePerks, RedistributeTimer );
			LoggingBase<IComponent>.Assert( this, OrbFillFactor >= 0f && OrbFillFactor <= 1f, "OrbFillFactor has to be within [0; 1]" );
			// Clamped after the assert, so a bad value still ends up within [0, 1].
			OrbFillFactor = OrbFillFactor.Clamp01();
		}

		private void OnRedistributePerks( float timeLeft, Updater.TimedEvent timedEvent )
		{
			if( SpawnableOrbs.Count == 0 )
				return;

			foreach( Entity spawnedOrb in spawnedOrbs )
			{
				// Entities that are no longer valid are skipped.
				if( !spawnedOrb.IsValid() )
					continue;
				World.Destroy( spawnedOrb );
			}
			spawnedOrbs.Clear();

			List<RandomPerkLocation> locations = new List<RandomPerkLocation>( World.CmpList<RandomPerkLocation>() );
			locations.RandomizeList();
			
			// 20 locations at 0.1 give 2 orbs, while 3 locations give 0.3, which rounds to 0 and
			// is raised to 1. The result is then capped at the number of locations, so with no
			// locations nothing spawns.
			int spawnCount = ( OrbFillFactor * locations.Count ).RoundToInt();
			if( spawnCount > OrbCountMax )
				spawnCount = OrbCountMax;
			else if( spawnCount <= 0 )
				spawnCount = 1;
			if( spawnCount > locations.Count )
				spawnCount = locations.Count;
			for( int i = 0; i < spawnCount; i++ )
			{
				// Templates may repeat, but positions do not, since the first spawnCount entries
				// of the shuffled list are used.
				EntityTemplate orb = SpawnableOrbs.RandomItem();

				Entity spawned = World.BeginCreate( orb );

				// The position is set before EndCreate.
				spawned.Location.Position = locations[i].Entity.Location.Position;

				World.EndCreate( spawned );

				spawnedOrbs.Add(spawned);
			}
		}
	}
}
