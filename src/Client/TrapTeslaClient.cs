/*
 * Maps the synchronized alive and state values onto the child Tesla controller's state in
 * OnAfterPropertySynch. It fires the controller's attack trigger when the synchronized state rises
 * from zero.
 */
using UnityEngine;

namespace Seltalia.Client
{
	public class TrapTeslaClient : EvilBehaviour, ISynchDataUpdate
	{
		[SynchFrom ( SynchableProperty.trapTeslaSageState )]
		int active;

		[SynchFrom ( SynchableProperty.combatAlive )]
		bool alive;

		TrapTeslaSage_GameController trap;
		
		SageInternal.SageTriggerVariable attackTrigger;
		
		/// <summary>
		/// Runs on every call and repeats the attack variable lookup even after trap is cached.
		/// </summary>
		void InitTrap ()
		{
			if ( trap == null )
			{
				trap = GetComponentInChildren<TrapTeslaSage_GameController> ();
			}

			if ( trap != null )
			{
				attackTrigger = trap.LibraryRuntime.FindVariable ( "attack" ) as SageInternal.SageTriggerVariable;
			}
		}

		public void OnAfterPropertySynch ()
		{
			InitTrap ();
			if ( trap != null )
			{
				trap.state = FindState ();
			}
		}

		[SynchFrom ( SynchableProperty.trapTeslaSageState )]
		void OnIsSomeoneAffectedChanged ( int o, int n )
		{
			InitTrap ();
			// Only a change from 0 to a positive value fires. A change from 2 to 3, or from 1 to
			// 0, does not.
			if ( attackTrigger != null && o == 0 && n > 0 )
			{
				attackTrigger.Set ();
			}
		}

		TrapDefaultStates FindState ()
		{
			// Broken takes priority, so a dead trap with active set to 1 is Broken, not Active.
			if ( !alive )
				return TrapDefaultStates.Broken;
			if ( active > 0 )
				return TrapDefaultStates.Active;
			return TrapDefaultStates.Idle;
		}
	}
}
