/*
 * Binds the TrapTeslaSage animation library. state reads and writes an enum variable as
 * TrapDefaultStates, Trigger_idle_animation sets a trigger, and eight state events each keep a
 * private delegate re-registered under "Default" and their state name. Reset selects the library
 * asset and DoAwake resolves the variables, which must happen before state or the trigger is used.
 */
using System;
using UnityEngine;

namespace Seltalia.Client
{
	public abstract class TrapTeslaSage_BaseController : SeltaliaSageController
	{
		#region AutoCode
		private SageInternal.SageEnumVariable enumVar_state;
		private SageInternal.SageTriggerVariable triggerVar_idle_animation;
		public TrapDefaultStates state {
			// The stored int is cast straight to TrapDefaultStates, so the library's enum order
			// must line up with that enum's values. TrapTeslaClient writes this property from
			// FindState.
			get { return (TrapDefaultStates)enumVar_state.Value;}
			set { enumVar_state.Value = (int)value; }
		}
		public void Trigger_idle_animation ()
		{
			triggerVar_idle_animation.Set ();
		}
		public override void Reset ()
		{
			base.Reset ();
			// Takes the first loaded library asset named TrapTeslaSage in any letter case. If none
			// is loaded, libraryAsset stays as it was.
			SageLibraryAsset[] librarys = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll ( typeof(SageLibraryAsset) );
			for ( int i = 0; i < librarys.Length; ++i )
			{
				if ( librarys[i].name.Equals ( "TrapTeslaSage", StringComparison.OrdinalIgnoreCase ) )
				{
					libraryAsset = librarys[i];
					break;
				}
			}
		}
		public override void DoAwake ()
		{
			base.DoAwake ();
			// A missing or differently typed variable leaves the field null, and later access to
			// state or the trigger then throws.
			enumVar_state = LibraryRuntime.FindVariable ( "state" ) as SageInternal.SageEnumVariable;
			// TrapTeslaClient resolves the attack trigger itself, while this class exposes only
			// idle_animation.
			triggerVar_idle_animation = LibraryRuntime.FindVariable ( "idle_animation" ) as SageInternal.SageTriggerVariable;
		}
		/// <summary>
		/// Each field holds the combined handlers for one state and direction. It is null until the
		/// first add and again after the last remove.
		/// </summary>
		private SageStateEnteredDelegate callback_attack_Enter;
		private SageStateExitedDelegate callback_attack_Exit;
		private SageStateEnteredDelegate callback_broken_Enter;
		private SageStateExitedDelegate callback_broken_Exit;
		private SageStateEnteredDelegate callback_idle_Enter;
		private SageStateExitedDelegate callback_idle_Exit;
		private SageStateEnteredDelegate callback_idle_animation_Enter;
		private SageStateExitedDelegate callback_idle_animation_Exit;
		/// <summary>
		/// The delegate is registered with the state on the first add. Later adds register the
		/// combined field with the state again.
		/// </summary>
		public event SageStateEnteredDelegate attack_Enter {
			add { 
				// Both branches append and re-register in the same way, so the result does not
				// depend on whether handlers were already present.
				if(callback_attack_Enter == null)
				{
					callback_attack_Enter += value;
					SetStateEnteredDelegate ( "Default", "attack", callback_attack_Enter );
				}
				else
				{
					callback_attack_Enter += value;
					SetStateEnteredDelegate ( "Default", "attack", callback_attack_Enter );
				}
			}
			// The state is given the updated delegate after each removal.
			remove { callback_attack_Enter -= value; SetStateEnteredDelegate ( "Default", "attack", callback_attack_Enter ); }
		}
		/// <summary>
		/// Exit events go through SetStateExitedDelegate and Enter events through
		/// SetStateEnteredDelegate. Otherwise the pattern matches attack_Enter.
		/// </summary>
		public event SageStateExitedDelegate attack_Exit {
			add {
				if(callback_attack_Exit == null)
				{
					callback_attack_Exit += value;
					SetStateExitedDelegate ( "Default", "attack", callback_attack_Exit );
				}
				else
				{
					callback_attack_Exit += value;
					SetStateExitedDelegate ( "Default", "attack", callback_attack_Exit );
				}
			}
			// Removing a handler that was never added leaves the field unchanged, but the state is
			// still re-registered.
			remove { callback_attack_Exit -= value; SetStateExitedDelegate ( "Default", "attack", callback_attack_Exit ); }
		}
		public event SageStateEnteredDelegate broken_Enter {
			add {
				if(callback_broken_Enter == null)
				{
					callback_broken_Enter += value;
					SetStateEnteredDelegate ( "Default", "broken", callback_broken_Enter );
				}
				else
				{
					callback_broken_Enter += value;
					SetStateEnteredDelegate ( "Default", "broken", callback_broken_Enter );
				}
			}
			// Delegate subtraction removes the last matching occurrence, so a handler added twice
			// must be removed twice before it stops running.
			remove { callback_broken_Enter -= value; SetStateEnteredDelegate ( "Default", "broken", callback_broken_Enter ); }
		}
		public event SageStateExitedDelegate broken_Exit {
			add {
				if(callback_broken_Exit == null)
				{
					callback_broken_Exit += value;
					SetStateExitedDelegate ( "Default", "broken", callback_broken_Exit );
				}
				else
				{
					callback_broken_Exit += value;
					SetStateExitedDelegate ( "Default", "broken", callback_broken_Exit );
				}
			}
			remove { callback_broken_Exit -= value; SetStateExitedDelegate ( "Default", "broken", callback_broken_Exit ); }
		}
		/// <summary>
		/// Handlers on idle_Enter are independent of those on idle_animation_Enter. Each event
		/// touches only its own field and state name.
		/// </summary>
		public event SageStateEnteredDelegate idle_Enter {
			add {
				if(callback_idle_Enter == null)
				{
					callback_idle_Enter += value;
					SetStateEnteredDelegate ( "Default", "idle", callback_idle_Enter );
				}
				else
				{
					callback_idle_Enter += value;
					SetStateEnteredDelegate ( "Default", "idle", callback_idle_Enter );
				}
			}
			remove { callback_idle_Enter -= value; SetStateEnteredDelegate ( "Default", "idle", callback_idle_Enter ); }
		}
		public event SageStateExitedDelegate idle_Exit {
			add {
				if(callback_idle_Exit == null)
				{
					callback_idle_Exit += value;
					SetStateExitedDelegate ( "Default", "idle", callback_idle_Exit );
				}
				else
				{
					callback_idle_Exit += value;
					SetStateExitedDelegate ( "Default", "idle", callback_idle_Exit );
				}
			}
			remove { callback_idle_Exit -= value; SetStateExitedDelegate ( "Default", "idle", callback_idle_Exit ); }
		}
		/// <summary>
		/// If SetStateEnteredDelegate throws, the handler has already been added to the field but
		/// is not registered with the state.
		/// </summary>
		public event SageStateEnteredDelegate idle_animation_Enter {
			add {
				if(callback_idle_animation_Enter == null)
				{
					callback_idle_animation_Enter += value;
					SetStateEnteredDelegate ( "Default", "idle_animation", callback_idle_animation_Enter );
				}
				else
				{
					callback_idle_animation_Enter += value;
					SetStateEnteredDelegate ( "Default", "idle_animation", callback_idle_animation_Enter );
				}
			}
			remove { callback_idle_animation_Enter -= value; SetStateEnteredDelegate ( "Default", "idle_animation", callback_idle_animation_Enter ); }
		}
		public event SageStateExitedDelegate idle_animation_Exit {
			add {
				if(callback_idle_animation_Exit == null)
				{
					callback_idle_animation_Exit += value;
					SetStateExitedDelegate ( "Default", "idle_animation", callback_idle_animation_Exit );
				}
				else
				{
					callback_idle_animation_Exit += value;
					SetStateExitedDelegate ( "Default", "idle_animation", callback_idle_animation_Exit );
				}
			}
			// Once the list is empty, null is passed to SetStateExitedDelegate for idle_animation.
			remove { callback_idle_animation_Exit -= value; SetStateExitedDelegate ( "Default", "idle_animation", callback_idle_animation_Exit ); }
		}
		#endregion
	}
}
