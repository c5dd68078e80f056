/*
 * Binds the TrapTentacle_Sage animation library to typed members. broken reads and writes a float
 * variable, Trigger_attack sets a trigger, and each state event keeps a private delegate that is
 * re-registered under "Default" and its state name whenever a handler is added or removed. Reset
 * picks the library asset and DoAwake resolves the variables, so the property and the trigger are
 * usable only after DoAwake.
 */
using System;
using UnityEngine;

namespace Seltalia.Client
{
	public abstract class TrapTentacle_Sage_BaseController : SeltaliaSageController
	{
		#region AutoCode
		private SageInternal.SageFloatVariable boolVar_broken;
		private SageInternal.SageTriggerVariable triggerVar_attack;
		public bool broken {
			// Any value above 0.01 reads as true, so 0.005 is false. The setter only ever writes 1
			// or 0.
			get { return ( boolVar_broken.Value > 0.01f ); }
			set { boolVar_broken.Value = (value) ? 1f : 0f; }
		}
		public void Trigger_attack ()
		{
			triggerVar_attack.Set ();
		}
		public override void Reset ()
		{
			base.Reset ();
			// FindObjectsOfTypeAll returns every loaded SageLibraryAsset, including ones not in a
			// scene. The first whose name matches in any letter case wins, and with no match
			// libraryAsset keeps its earlier value.
			SageLibraryAsset[] librarys = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll ( typeof(SageLibraryAsset) );
			for ( int i = 0; i < librarys.Length; ++i )
			{
				if ( librarys[i].name.Equals ( "TrapTentacle_Sage", StringComparison.OrdinalIgnoreCase ) )
				{
					libraryAsset = librarys[i];
					break;
				}
			}
		}
		public override void DoAwake ()
		{
			base.DoAwake ();
			// The as casts yield null when a variable is missing or has another type. broken and
			// Trigger_attack would then throw NullReferenceException.
			boolVar_broken = LibraryRuntime.FindVariable ( "broken" ) as SageInternal.SageFloatVariable;
			triggerVar_attack = LibraryRuntime.FindVariable ( "attack" ) as SageInternal.SageTriggerVariable;
		}
		/// <summary>
		/// One field per state and direction holds the combined handlers. The event accessors below
		/// are the only code that writes them.
		/// </summary>
		private SageStateEnteredDelegate callback_attack_Enter;
		private SageStateExitedDelegate callback_attack_Exit;
		private SageStateEnteredDelegate callback_die_Enter;
		private SageStateExitedDelegate callback_die_Exit;
		private SageStateEnteredDelegate callback_die_pose_Enter;
		private SageStateExitedDelegate callback_die_pose_Exit;
		private SageStateEnteredDelegate callback_idle_Enter;
		private SageStateExitedDelegate callback_idle_Exit;
		private SageStateEnteredDelegate callback_spawn_Enter;
		private SageStateExitedDelegate callback_spawn_Exit;
		public event SageStateEnteredDelegate attack_Enter {
			add {
				callback_attack_Enter += value;
				// The whole combined delegate is passed each time, so the state gets every current
				// handler. Adding the same handler twice makes it run twice.
				SetStateEnteredDelegate ( "Default", "attack", callback_attack_Enter );
			}
			// Removing a handler also passes the new list to the state.
			remove {
				callback_attack_Enter -= value;
				SetStateEnteredDelegate ( "Default", "attack", callback_attack_Enter );
			}
		}
		public event SageStateExitedDelegate attack_Exit {
			add {
				callback_attack_Exit += value;
				SetStateExitedDelegate ( "Default", "attack", callback_attack_Exit );
			}
			remove {
				callback_attack_Exit -= value;
				SetStateExitedDelegate ( "Default", "attack", callback_attack_Exit );
			}
		}
		public event SageStateEnteredDelegate die_Enter {
			add {
				callback_die_Enter += value;
				SetStateEnteredDelegate ( "Default", "die", callback_die_Enter );
			}
			remove {
				// When the last handler is removed the field becomes null, and null is what gets
				// registered.
				callback_die_Enter -= value;
				SetStateEnteredDelegate ( "Default", "die", callback_die_Enter );
			}
		}
		public event SageStateExitedDelegate die_Exit {
			add {
				callback_die_Exit += value;
				SetStateExitedDelegate ( "Default", "die", callback_die_Exit );
			}
			remove {
				callback_die_Exit -= value;
				SetStateExitedDelegate ( "Default", "die", callback_die_Exit );
			}
		}
		/// <summary>
		/// die_pose is a state separate from die, with its own pair of delegates.
		/// </summary>
		public event SageStateEnteredDelegate die_pose_Enter {
			add {
				callback_die_pose_Enter += value;
				SetStateEnteredDelegate ( "Default", "die_pose", callback_die_pose_Enter );
			}
			remove {
				callback_die_pose_Enter -= value;
				SetStateEnteredDelegate ( "Default", "die_pose", callback_die_pose_Enter );
			}
		}
		public event SageStateExitedDelegate die_pose_Exit {
			add {
				callback_die_pose_Exit += value;
				SetStateExitedDelegate ( "Default", "die_pose", callback_die_pose_Exit );
			}
			remove {
				callback_die_pose_Exit -= value;
				SetStateExitedDelegate ( "Default", "die_pose", callback_die_pose_Exit );
			}
		}
		public event SageStateEnteredDelegate idle_Enter {
			add {
				callback_idle_Enter += value;
				SetStateEnteredDelegate ( "Default", "idle", callback_idle_Enter );
			}
			remove {
				callback_idle_Enter -= value;
				SetStateEnteredDelegate ( "Default", "idle", callback_idle_Enter );
			}
		}
		public event SageStateExitedDelegate idle_Exit {
			add {
				callback_idle_Exit += value;
				SetStateExitedDelegate ( "Default", "idle", callback_idle_Exit );
			}
			remove {
				callback_idle_Exit -= value;
				SetStateExitedDelegate ( "Default", "idle", callback_idle_Exit );
			}
		}
		public event SageStateEnteredDelegate spawn_Enter {
			add {
				callback_spawn_Enter += value;
				SetStateEnteredDelegate ( "Default", "spawn", callback_spawn_Enter );
			}
			remove {
				callback_spawn_Enter -= value;
				SetStateEnteredDelegate ( "Default", "spawn", callback_spawn_Enter );
			}
		}
		public event SageStateExitedDelegate spawn_Exit {
			add {
				callback_spawn_Exit += value;
				SetStateExitedDelegate ( "Default", "spawn", callback_spawn_Exit );
			}
			remove {
				callback_spawn_Exit -= value;
				SetStateExitedDelegate ( "Default", "spawn", callback_spawn_Exit );
			}
		}
		#endregion
	}
}
