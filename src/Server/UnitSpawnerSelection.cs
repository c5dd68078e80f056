/*
 * Abstract base that turns the templates from GetSpawnTemplates into entities that are begun but
 * not finished. It groups them into a new Raid owned by the spawner's owner, and UnitSpawner later
 * finishes both.
 */
using System.Collections.Generic;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[OnceAttribute, RequireValidOwner ]
	public abstract class UnitSpawnerSelection : Logging, IComponent
	{
		public Entity Entity { get; private set; }


		protected abstract List<EntityTemplate> GetSpawnTemplates ();

		public Pair<List<Entity>, Raid> CreateUnfinishedEntities ()
		{
			List<EntityTemplate> spawnTemplates = GetSpawnTemplates ();

			Raid raid = null;
			// A null or empty template list returns an empty list and a null raid, without
			// creating a raid entity.
			List<Entity> res = new List<Entity> ( spawnTemplates == null ? 0 : spawnTemplates.Count );

			if ( spawnTemplates != null && spawnTemplates.Count > 0 )
			{
				Entity raidEntity = World.BeginCreate ( typeof ( Raid ) );
				raidEntity.Owner = Entity.Owner;
				raid = raidEntity.Cmp<Raid> ();

				for ( int i = 0 ; i < spawnTemplates.Count ; i++ )
				{
					EntityTemplate t = spawnTemplates[i];
					// Null templates are skipped, so the list can be shorter than the template
					// list. The raid still exists even if every entry was null.
					if ( t == null )
					{
						continue;
					}

					Entity newEntity = Entity.BeginCreate ( t );

					if ( raid != null )
						raid.AddMember ( newEntity.CmpOrAdd<RaidMember>() );

					res.Add ( newEntity );
				}
			}

			return Pair.Create ( res, raid );
		}
	}
}
