/*
 * Keeps one FloatingName per client unit. Each is cloned from an inactive prototype, for the units
 * that exist at enable and on each OnCreated event. Each is destroyed on OnDestroyed or when the
 * panel is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class FloatingNamesPanel : EvilBehaviour
	{
		[SerializeField]
		private FloatingName floatingNamePrototype;

		private Dictionary<UnitClient, FloatingName> units = new Dictionary<UnitClient, FloatingName>();

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			// Clones copy this inactive state, so each clone stays inactive until Init has stored
			// its unit; SetActive(true) then triggers InitUnit.
			floatingNamePrototype.gameObject.SetActive( false );

			units.Clear();
			for( int i = 0; i < UnitClient.Units.Count; i++ )
				UnitCreated( UnitClient.Units[i] );

			UnitClient.OnCreated += UnitCreated;
			UnitClient.OnDestroyed += UnitDestroyed;
		}

		protected override void OnEvilDisable()
		{
			UnitClient.OnCreated -= UnitCreated;
			UnitClient.OnDestroyed -= UnitDestroyed;

			foreach( var name in units.Values )
			{
				// A vanished entry is expected only while the server shuts down.
				if( name == null )
					LoggingBase<Object>.Assert( this, UtilsClient.IsServerShuttingDown, "FloatingName object is unexpectedly gone" );
				else
					Destroy( name.gameObject );
			}

			units.Clear();

			base.OnEvilDisable();
		}

		private void UnitCreated( UnitClient unit )
		{
			// Drops any existing name for the unit first, so a repeated create replaces it instead
			// of making Dictionary.Add throw.
			UnitDestroyed( unit );

			var name = Instantiate( floatingNamePrototype );
			name.name = unit.name + "_FloatingName";
			name.transform.SetParent( transform, false );
			name.Init( unit );
			name.gameObject.SetActive( true );

			units.Add( unit, name );
		}

		private void UnitDestroyed( UnitClient unit )
		{
			FloatingName name;
			if( units.TryGetValue( unit, out name ) )
			{
				if( name == null )
					LoggingBase<Object>.Assert( this, UtilsClient.IsServerShuttingDown, "FloatingName object is unexpectedly gone" );
				else
					Destroy( name.gameObject );

				units.Remove( unit );
			}
		}
	}
}
