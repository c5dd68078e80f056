/*
 * Runs one spawn. It asks the UnitSpawnerSelection for entities that are begun but not finished,
 * together with their raid. Modifiers and the EnemyPlayer setting then adjust them, and
 * UnitSpawnerProcess receives them. Finally their creation is finished and events are raised.
 * Everything that changes the new units happens between BeginCreate in the selection and
 * World.EndCreate here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent ( typeof ( UnitSpawnerProcess ) )]
	[EvilRequireComponent ( typeof ( Location ) )]
	[EvilRequireComponent ( typeof ( UnitSpawnerSelection ) )]
	public class UnitSpawner : Logging, IComponent
	{
		public Entity Entity { get; private set; }

		[Persist, ExpectedSceneChanged, Description ( "If set, units spawned by this spanwer will get their enemy player set to this, presuming they have a brain component like AttackDungeonHeart or AttackNearestEnemy" )]
		public OwnerEn EnemyPlayer;

		[Persist, ExpectedSceneChanged, Description ( "If set, spawned units will use their InformEnterDungeon logic as if they had entered the dungeon through a portal" )]
		public bool InformDungeonOwnerOfSpawn;

		#region events
		public delegate void SpawnedFn ( List<Entity> spawns, Raid unitRaid );
		public EventRegistrar<SpawnedFn, List<Entity>, Raid> Spawned { get { return new EventRegistrar<SpawnedFn, List<Entity>, Raid> ( this, "Spawned" ); } }
		public static EventRegistrar<Action<UnitSpawner, Raid>, UnitSpawner, Raid> SpawnedGlobal { get { return new EventRegistrar<Action<UnitSpawner, Raid>, UnitSpawner, Raid> ( null, "SpawnedGlobal" ); } }
		#endregion
		/// <summary>
		/// Returns the pair the selection produced unchanged. The raid is null when the selection
		/// had no templates.
		/// </summary>
		public Pair<List<Entity>, Raid> Spawn ()
		{
			Pair<List<Entity>, Raid> res = Entity.Cmp<UnitSpawnerSelection> ().CreateUnfinishedEntities ();
			List<Entity> newUnits = res.First;
			Raid raid = res.Second;

			// ToArray iterates a snapshot, so a modifier that adds or removes components during
			// OnSpawn does not disturb the loop.
			foreach( IUnitSpawnerModifier mod in Entity.CmpList<IUnitSpawnerModifier>().ToArray() )
				mod.OnSpawn ( newUnits, raid == null ? null : raid.Entity );

			// When EnemyPlayer is left at Default, the units keep whatever enemy player their
			// components already have.
			if ( EnemyPlayer != OwnerEn.Default )
			{
				foreach ( Entity unit in newUnits )
				{
					foreach ( IEnemyPlayerActivity ena in unit.CmpList<IEnemyPlayerActivity>() )
						ena.SetEnemyPlayer ( EnemyPlayer );
				}
			}

			Entity.Cmp<UnitSpawnerProcess> ().FinishSpawn ( newUnits, raid );

			// EndCreate runs only after the modifiers, enemy player and FinishSpawn have all been
			// applied. Units are ended before their raid.
			foreach ( Entity unit in newUnits )
				World.EndCreate ( unit );

			if ( raid != null )
				World.EndCreate ( raid.Entity );

			// Spawned fires even for an empty list and a null raid.
			Spawned.Raise ( newUnits, raid );


			// SpawnedGlobal and the dungeon-owner notification are skipped when nothing spawned.
			if ( newUnits.Count > 0 )
			{
				SpawnedGlobal.Raise ( this, raid );

				if ( InformDungeonOwnerOfSpawn )
				{
					foreach ( Entity minion in newUnits )
					{
						InformEnterDungeon ied = minion.Cmp<InformEnterDungeon>();
						if (ied != null)
							ied.InformNowIfAppropriate();
					}
				}
			}
			return res;
		}
	}
}
