/*
 * Binds the TrapThresher_Sage animation library. broken and enemy_around read and write float
 * variables as booleans, two methods fire the idle_animation and idle_attack triggers, and sixteen
 * events cover entering and exiting eight states. Reset chooses the library asset and DoAwake
 * resolves the four variables. Each event keeps its handlers in a private field and registers the
 * combined delegate under "Default" and the state name on every add and remove.
 * TrapThresher_Sage_GameController drives enemy_around and both triggers.
 */
using System;
using UnityEngine;

namespace Seltalia.Client
{
	public abstract class TrapThresher_Sage_BaseController : SeltaliaSageController
	{
		#region AutoCode
		private SageInternal.SageFloatVariable boolVar_broken;
		private SageInternal.SageFloatVariable boolVar_enemy_around;
		private SageInternal.SageTriggerVariable triggerVar_idle_animation;
		private SageInternal.SageTriggerVariable triggerVar_idle_attack;
		public bool broken {
			// Reads true for any value above 0.01, so 0.5 is true and 0.005 is false. The setter
			// writes exactly 1 or 0.
			get { return ( boolVar_broken.Value > 0.01f ); }
			set { boolVar_broken.Value = (value) ? 1f : 0f; }
		}
		public bool enemy_around {
			// Set when an enemy enters the trigger volume, and rewritten every frame by
			// TrapThresher_Sage_GameController.Update.
			get { return ( boolVar_enemy_around.Value > 0.01f ); }
			set { boolVar_enemy_around.Value = (value) ? 1f : 0f; }
		}
		public void Trigger_idle_animation ()
		{
			// Chosen by the game controller's Idle loop two times in three.
			triggerVar_idle_animation.Set ();
		}
		public void Trigger_idle_attack ()
		{
			// Chosen one time in three by the same Idle loop.
			triggerVar_idle_attack.Set ();
		}
		public override void Reset ()
		{
			base.Reset ();
			// Every loaded SageLibraryAsset is scanned, whether or not it is in a scene. The first
			// case-insensitive match is kept, and with no match libraryAsset stays untouched.
			SageLibraryAsset[] librarys = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll ( typeof(SageLibraryAsset) );
			for ( int i = 0; i < librarys.Length; ++i )
			{
				if ( librarys[i].name.Equals ( "TrapThresher_Sage", StringComparison.OrdinalIgnoreCase ) )
				{
					libraryAsset = librarys[i];
					break;
				}
			}
		}
		public override void DoAwake ()
		{
			base.DoAwake ();
			// Each lookup uses as, so a missing variable, or one of another type, yields null. The
			// matching property or trigger method then throws.
			boolVar_broken = LibraryRuntime.FindVariable ( "broken" ) as SageInternal.SageFloatVariable;
			boolVar_enemy_around = LibraryRuntime.FindVariable ( "enemy_around" ) as SageInternal.SageFloatVariable;
			// These must be resolved before the Idle coroutine fires its first trigger, which
			// comes at least 3 seconds after Start.
			triggerVar_idle_animation = LibraryRuntime.FindVariable ( "idle_animation" ) as SageInternal.SageTriggerVariable;
			triggerVar_idle_attack = LibraryRuntime.FindVariable ( "idle_attack" ) as SageInternal.SageTriggerVariable;
		}
		/// <summary>
		/// Enter and exit fields come in pairs, one pair per state, and each is null until its
		/// first handler is added.
		/// </summary>
		private SageStateEnteredDelegate callback_activation_Enter;
		private SageStateExitedDelegate callback_activation_Exit;
		private SageStateEnteredDelegate callback_active_Enter;
		private SageStateExitedDelegate callback_active_Exit;
		private SageStateEnteredDelegate callback_broken_Enter;
		private SageStateExitedDelegate callback_broken_Exit;
		private SageStateEnteredDelegate callback_deactivation_Enter;
		private SageStateExitedDelegate callback_deactivation_Exit;
		private SageStateEnteredDelegate callback_idle_Enter;
		private SageStateExitedDelegate callback_idle_Exit;
		private SageStateEnteredDelegate callback_idle_activation_Enter;
		private SageStateExitedDelegate callback_idle_activation_Exit;
		private SageStateEnteredDelegate callback_idle_animation_Enter;
		private SageStateExitedDelegate callback_idle_animation_Exit;
		private SageStateEnteredDelegate callback_idle_deactivation_Enter;
		private SageStateExitedDelegate callback_idle_deactivation_Exit;
		/// <summary>
		/// The delegate is registered with the state on every add, so the state always holds
		/// the current combined delegate.
		/// </summary>
		public event SageStateEnteredDelegate activation_Enter {
			add { 
				// The null check separates the first add from later ones, yet both paths append
				// the handler and re-register the result.
				if(callback_activation_Enter == null)
				{
					callback_activation_Enter += value;
					SetStateEnteredDelegate ( "Default", "activation", callback_activation_Enter );
				}
				else
				{
					callback_activation_Enter += value;
					SetStateEnteredDelegate ( "Default", "activation", callback_activation_Enter );
				}
			}
			// The state is given the updated delegate after each removal.
			remove { callback_activation_Enter -= value; SetStateEnteredDelegate ( "Default", "activation", callback_activation_Enter ); }
		}
		/// <summary>
		/// Uses SetStateExitedDelegate, with the same list and registration rules as
		/// activation_Enter.
		/// </summary>
		public event SageStateExitedDelegate activation_Exit {
			add {
				if(callback_activation_Exit == null)
				{
					callback_activation_Exit += value;
					SetStateExitedDelegate ( "Default", "activation", callback_activation_Exit );
				}
				else
				{
					callback_activation_Exit += value;
					SetStateExitedDelegate ( "Default", "activation", callback_activation_Exit );
				}
			}
			// A remove that empties the list registers null for the exit of the activation state.
			remove { callback_activation_Exit -= value; SetStateExitedDelegate ( "Default", "activation", callback_activation_Exit ); }
		}
		/// <summary>
		/// active and activation are different states, and each event passes only its own state
		/// name.
		/// </summary>
		public event SageStateEnteredDelegate active_Enter {
			add { 
				if(callback_active_Enter == null)
				{
					callback_active_Enter += value;
					SetStateEnteredDelegate ( "Default", "active", callback_active_Enter );
				}
				else
				{
					callback_active_Enter += value;
					SetStateEnteredDelegate ( "Default", "active", callback_active_Enter );
				}
			}
			// Subtraction drops the last occurrence of the handler, so one added twice keeps
			// running until it is removed twice.
			remove { callback_active_Enter -= value; SetStateEnteredDelegate ( "Default", "active", callback_active_Enter ); }
		}
		public event SageStateExitedDelegate active_Exit {
			add {
				if(callback_active_Exit == null)
				{
					callback_active_Exit += value;
					SetStateExitedDelegate ( "Default", "active", callback_active_Exit );
				}
				else
				{
					callback_active_Exit += value;
					SetStateExitedDelegate ( "Default", "active", callback_active_Exit );
				}
			}
			remove { callback_active_Exit -= value; SetStateExitedDelegate ( "Default", "active", callback_active_Exit ); }
		}
		/// <summary>
		/// This state shares its name with the broken variable, but the event only registers
		/// handlers. Setting broken goes through the property above.
		/// </summary>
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
			remove { callback_broken_Enter -= value; SetStateEnteredDelegate ( "Default", "broken", callback_broken_Enter ); }
		}
		/// <summary>
		/// If SetStateExitedDelegate throws, the handler is already in the field but not registered
		/// with the state.
		/// </summary>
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
		/// Events for deactivation and idle_deactivation are separate, and handlers on one never
		/// reach the other's state.
		/// </summary>
		public event SageStateEnteredDelegate deactivation_Enter {
			add {
				if(callback_deactivation_Enter == null)
				{
					callback_deactivation_Enter += value;
					SetStateEnteredDelegate ( "Default", "deactivation", callback_deactivation_Enter );
				}
				else
				{
					callback_deactivation_Enter += value;
					SetStateEnteredDelegate ( "Default", "deactivation", callback_deactivation_Enter );
				}
			}
			remove { callback_deactivation_Enter -= value; SetStateEnteredDelegate ( "Default", "deactivation", callback_deactivation_Enter ); }
		}
		/// <summary>
		/// Adding a null handler leaves the field as it was but still re-registers it.
		/// </summary>
		public event SageStateExitedDelegate deactivation_Exit {
			add {
				if(callback_deactivation_Exit == null)
				{
					callback_deactivation_Exit += value;
					SetStateExitedDelegate ( "Default", "deactivation", callback_deactivation_Exit );
				}
				else
				{
					callback_deactivation_Exit += value;
					SetStateExitedDelegate ( "Default", "deactivation", callback_deactivation_Exit );
				}
			}
			remove { callback_deactivation_Exit -= value; SetStateExitedDelegate ( "Default", "deactivation", callback_deactivation_Exit ); }
		}
		/// <summary>
		/// Registered under the name idle. idle_activation, idle_animation and idle_deactivation
		/// each have their own events.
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
		/// <summary>
		/// As with any multicast delegate, the combined handlers run in the order they were added.
		/// </summary>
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
		/// Follows the same add and remove pattern as activation_Enter, with the state name
		/// idle_activation.
		/// </summary>
		public event SageStateEnteredDelegate idle_activation_Enter {
			add {
				if(callback_idle_activation_Enter == null)
				{
					callback_idle_activation_Enter += value;
					SetStateEnteredDelegate ( "Default", "idle_activation", callback_idle_activation_Enter );
				}
				else
				{
					callback_idle_activation_Enter += value;
					SetStateEnteredDelegate ( "Default", "idle_activation", callback_idle_activation_Enter );
				}
			}
			remove { callback_idle_activation_Enter -= value; SetStateEnteredDelegate ( "Default", "idle_activation", callback_idle_activation_Enter ); }
		}
		/// <summary>
		/// The exit of idle_activation registers through SetStateExitedDelegate, using the same
		/// state name as its Enter counterpart.
		/// </summary>
		public event SageStateExitedDelegate idle_activation_Exit {
			add {
				if(callback_idle_activation_Exit == null)
				{
					callback_idle_activation_Exit += value;
					SetStateExitedDelegate ( "Default", "idle_activation", callback_idle_activation_Exit );
				}
				else
				{
					callback_idle_activation_Exit += value;
					SetStateExitedDelegate ( "Default", "idle_activation", callback_idle_activation_Exit );
				}
			}
			remove { callback_idle_activation_Exit -= value; SetStateExitedDelegate ( "Default", "idle_activation", callback_idle_activation_Exit ); }
		}
		/// <summary>
		/// Shares its name with the idle_animation trigger, but the event only registers handlers
		/// with the state of that name. Firing the trigger is done by Trigger_idle_animation.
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
			remove { callback_idle_animation_Exit -= value; SetStateExitedDelegate ( "Default", "idle_animation", callback_idle_animation_Exit ); }
		}
		/// <summary>
		/// Mirrors idle_activation_Enter for the idle_deactivation state. Only these accessors read
		/// the private field.
		/// </summary>
		public event SageStateEnteredDelegate idle_deactivation_Enter {
			add {
				if(callback_idle_deactivation_Enter == null)
				{
					callback_idle_deactivation_Enter += value;
					SetStateEnteredDelegate ( "Default", "idle_deactivation", callback_idle_deactivation_Enter );
				}
				else
				{
					callback_idle_deactivation_Enter += value;
					SetStateEnteredDelegate ( "Default", "idle_deactivation", callback_idle_deactivation_Enter );
				}
			}
			remove { callback_idle_deactivation_Enter -= value; SetStateEnteredDelegate ( "Default", "idle_deactivation", callback_idle_deactivation_Enter ); }
		}
		/// <summary>
		/// This is the last of the sixteen events, and each of the eight states has exactly one
		/// Enter and one Exit event.
		/// </summary>
		public event SageStateExitedDelegate idle_deactivation_Exit {
			add {
				if(callback_idle_deactivation_Exit == null)
				{
					callback_idle_deactivation_Exit += value;
					SetStateExitedDelegate ( "Default", "idle_deactivation", callback_idle_deactivation_Exit );
				}
				else
				{
					callback_idle_deactivation_Exit += value;
					SetStateExitedDelegate ( "Default", "idle_deactivation", callback_idle_deactivation_Exit );
				}
			}
			// Removal re-registers even when the field was already null, passing null again.
			remove { callback_idle_deactivation_Exit -= value; SetStateExitedDelegate ( "Default", "idle_deactivation", callback_idle_deactivation_Exit ); }
		}
		#endregion
	}
}
