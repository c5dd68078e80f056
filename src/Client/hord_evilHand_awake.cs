/*
 * Exposes the Sage library named hord_EvilHand_awake to game code: each of twenty states of its
 * Awake_StateMachine gets an enter event and an exit event, and one float variable,
 * awake_cinematic, is exposed as a property. The empty GameController subclass is the component
 * offered in the menu, and the abstract base holds all behaviour. Each event keeps its handlers in
 * a private delegate field and, on every add or remove, passes the updated field to
 * SetStateEnteredDelegate or SetStateExitedDelegate. Reset binds libraryAsset by name, and DoAwake
 * looks up the float variable that awake_cinematic needs before it can be read or written.
 */
using System;
using System.Diagnostics;
using System.Timers;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;
using UnityEngine;
using Biped;
using Seltalia.Shared;
using Seltalia.Client;
using SageInternal;
namespace Seltalia.Client
{
 /// <summary>
 /// Empty subclass: all behaviour comes from the base, and the attribute lists it under Sage/Game
 /// in the component menu.
 /// </summary>
 [UnityEngine.AddComponentMenu("Sage/Game/hord_EvilHand_awake_GameController")] public class hord_EvilHand_awake_GameController : hord_EvilHand_awake_BaseController {}
public abstract class hord_EvilHand_awake_BaseController : SeltaliaSageController
{
	#region Event Declarations
	/// <summary>
	/// Holds the combined _01_idle_sleep enter handlers; it starts null, and only the event
	/// accessors below change it, since the field is private.
	/// </summary>
	private SageStateEnteredDelegate callback__01_idle_sleep_Enter;
	public event SageStateEnteredDelegate _01_idle_sleep_Enter 
	{
		add
		{
			// The combined delegate is handed to SetStateEnteredDelegate on every add, so the
			// state machine holds all current subscribers.
			if (callback__01_idle_sleep_Enter == null)
			{
				callback__01_idle_sleep_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_01_idle_sleep", callback__01_idle_sleep_Enter);
			}
			else
			{
				callback__01_idle_sleep_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_01_idle_sleep", callback__01_idle_sleep_Enter);
			}
		}
		// Removing hands the remaining delegate to the state machine again, null once the last
		// one is removed.
		remove { callback__01_idle_sleep_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_01_idle_sleep", callback__01_idle_sleep_Enter); }
	}
	
	/// <summary>
	/// Exit handlers must match SageStateExitedDelegate, a different delegate type from the one the
	/// enter events use, so one method serves both only if its signature fits each type.
	/// </summary>
	private SageStateExitedDelegate callback__01_idle_sleep_Exit;
	public event SageStateExitedDelegate _01_idle_sleep_Exit
	{
		add
		{
			// Same registration as the enter event. Exit registrations go through
			// SetStateExitedDelegate, not the entered variant.
			if (callback__01_idle_sleep_Exit == null)
			{
				callback__01_idle_sleep_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_01_idle_sleep", callback__01_idle_sleep_Exit);
			}
			else
			{
				callback__01_idle_sleep_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_01_idle_sleep", callback__01_idle_sleep_Exit);
			}
		}
		remove { callback__01_idle_sleep_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_01_idle_sleep", callback__01_idle_sleep_Exit); }
	}
	
	/// <summary>
	/// The state string passed in each call is the only link to the library's state, so renaming a
	/// state there means changing the string in both the enter and exit accessors, in both add
	/// branches and in remove.
	/// </summary>
	private SageStateEnteredDelegate callback__01_idle_sleep_2_Enter;
	public event SageStateEnteredDelegate _01_idle_sleep_2_Enter 
	{
		add
		{
			// Every event below follows the same pattern. The state machine is told of the
			// delegate on every add and remove. Keep that if you change one accessor, so all
			// states behave alike.
			if (callback__01_idle_sleep_2_Enter == null)
			{
				callback__01_idle_sleep_2_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_01_idle_sleep_2", callback__01_idle_sleep_2_Enter);
			}
			else
			{
				callback__01_idle_sleep_2_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_01_idle_sleep_2", callback__01_idle_sleep_2_Enter);
			}
		}
		remove { callback__01_idle_sleep_2_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_01_idle_sleep_2", callback__01_idle_sleep_2_Enter); }
	}
	
	/// <summary>
	/// Worked case: adding handler A then B passes A, then A+B to SetStateExitedDelegate; removing
	/// A afterwards passes B alone, and removing B then passes null.
	/// </summary>
	private SageStateExitedDelegate callback__01_idle_sleep_2_Exit;
	public event SageStateExitedDelegate _01_idle_sleep_2_Exit
	{
		add
		{
			if (callback__01_idle_sleep_2_Exit == null)
			{
				callback__01_idle_sleep_2_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_01_idle_sleep_2", callback__01_idle_sleep_2_Exit);
			}
			else
			{
				callback__01_idle_sleep_2_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_01_idle_sleep_2", callback__01_idle_sleep_2_Exit);
			}
		}
		remove { callback__01_idle_sleep_2_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_01_idle_sleep_2", callback__01_idle_sleep_2_Exit); }
	}
	
	/// <summary>
	/// Adding the same handler twice stores it twice, so one invocation of the combined delegate
	/// calls it twice; each remove takes off only the last occurrence.
	/// </summary>
	private SageStateEnteredDelegate callback__02_awake_Enter;
	public event SageStateEnteredDelegate _02_awake_Enter 
	{
		add
		{
			if (callback__02_awake_Enter == null)
			{
				callback__02_awake_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_02_awake", callback__02_awake_Enter);
			}
			else
			{
				callback__02_awake_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_02_awake", callback__02_awake_Enter);
			}
		}
		remove { callback__02_awake_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_02_awake", callback__02_awake_Enter); }
	}
	
	/// <summary>
	/// Removing a handler that was never added leaves the field unchanged, yet remove still calls
	/// SetStateExitedDelegate with that same delegate again.
	/// </summary>
	private SageStateExitedDelegate callback__02_awake_Exit;
	public event SageStateExitedDelegate _02_awake_Exit
	{
		add
		{
			if (callback__02_awake_Exit == null)
			{
				callback__02_awake_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_02_awake", callback__02_awake_Exit);
			}
			else
			{
				callback__02_awake_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_02_awake", callback__02_awake_Exit);
			}
		}
		remove { callback__02_awake_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_02_awake", callback__02_awake_Exit); }
	}
	
	private SageStateEnteredDelegate callback__03_standup_Enter;
	public event SageStateEnteredDelegate _03_standup_Enter 
	{
		add
		{
			// The null check picks a branch, but both branches add and register the same way, so
			// the first subscriber to _03_standup is treated like any later one.
			if (callback__03_standup_Enter == null)
			{
				callback__03_standup_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_03_standup", callback__03_standup_Enter);
			}
			else
			{
				callback__03_standup_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_03_standup", callback__03_standup_Enter);
			}
		}
		remove { callback__03_standup_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_03_standup", callback__03_standup_Enter); }
	}
	
	/// <summary>
	/// Every accessor here passes the machine name Awake_StateMachine; only the state string and
	/// the choice of Entered or Exited call differ between events.
	/// </summary>
	private SageStateExitedDelegate callback__03_standup_Exit;
	public event SageStateExitedDelegate _03_standup_Exit
	{
		add
		{
			if (callback__03_standup_Exit == null)
			{
				callback__03_standup_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_03_standup", callback__03_standup_Exit);
			}
			else
			{
				callback__03_standup_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_03_standup", callback__03_standup_Exit);
			}
		}
		remove { callback__03_standup_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_03_standup", callback__03_standup_Exit); }
	}
	
	/// <summary>
	/// Names follow one scheme: the state string plus _Enter or _Exit for the event, and callback_
	/// in front for the field, so state _04_again gives callback__04_again_Enter with a double
	/// underscore.
	/// </summary>
	private SageStateEnteredDelegate callback__04_again_Enter;
	public event SageStateEnteredDelegate _04_again_Enter 
	{
		add
		{
			if (callback__04_again_Enter == null)
			{
				callback__04_again_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_04_again", callback__04_again_Enter);
			}
			else
			{
				callback__04_again_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_04_again", callback__04_again_Enter);
			}
		}
		remove { callback__04_again_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_04_again", callback__04_again_Enter); }
	}
	
	/// <summary>
	/// Outside code can reach this field only through add and remove, so every change to the
	/// _04_again exit handlers is followed by a SetStateExitedDelegate call.
	/// </summary>
	private SageStateExitedDelegate callback__04_again_Exit;
	public event SageStateExitedDelegate _04_again_Exit
	{
		add
		{
			if (callback__04_again_Exit == null)
			{
				callback__04_again_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_04_again", callback__04_again_Exit);
			}
			else
			{
				callback__04_again_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_04_again", callback__04_again_Exit);
			}
		}
		remove { callback__04_again_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_04_again", callback__04_again_Exit); }
	}
	
	/// <summary>
	/// _04_idle_02 and _04_idle_hangAround share the _04 prefix with _04_again but are separate
	/// states, each with its own fields and registration calls.
	/// </summary>
	private SageStateEnteredDelegate callback__04_idle_02_Enter;
	public event SageStateEnteredDelegate _04_idle_02_Enter 
	{
		add
		{
			if (callback__04_idle_02_Enter == null)
			{
				callback__04_idle_02_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_04_idle_02", callback__04_idle_02_Enter);
			}
			else
			{
				callback__04_idle_02_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_04_idle_02", callback__04_idle_02_Enter);
			}
		}
		remove { callback__04_idle_02_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_04_idle_02", callback__04_idle_02_Enter); }
	}
	
	/// <summary>
	/// Worked case: adding A, B, A and then removing A once leaves A+B, because removal takes the
	/// last matching entry; that pair is what gets registered.
	/// </summary>
	private SageStateExitedDelegate callback__04_idle_02_Exit;
	public event SageStateExitedDelegate _04_idle_02_Exit
	{
		add
		{
			if (callback__04_idle_02_Exit == null)
			{
				callback__04_idle_02_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_04_idle_02", callback__04_idle_02_Exit);
			}
			else
			{
				callback__04_idle_02_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_04_idle_02", callback__04_idle_02_Exit);
			}
		}
		remove { callback__04_idle_02_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_04_idle_02", callback__04_idle_02_Exit); }
	}
	
	/// <summary>
	/// Nothing in this class invokes the field; the handlers reach the state machine only through
	/// the SetStateEnteredDelegate calls in these accessors.
	/// </summary>
	private SageStateEnteredDelegate callback__04_idle_hangAround_Enter;
	public event SageStateEnteredDelegate _04_idle_hangAround_Enter 
	{
		add
		{
			if (callback__04_idle_hangAround_Enter == null)
			{
				callback__04_idle_hangAround_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_04_idle_hangAround", callback__04_idle_hangAround_Enter);
			}
			else
			{
				callback__04_idle_hangAround_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_04_idle_hangAround", callback__04_idle_hangAround_Enter);
			}
		}
		remove { callback__04_idle_hangAround_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_04_idle_hangAround", callback__04_idle_hangAround_Enter); }
	}
	
	/// <summary>
	/// After remove brings the field back to null, the next add takes the null branch again, so a
	/// state can gain and lose subscribers any number of times.
	/// </summary>
	private SageStateExitedDelegate callback__04_idle_hangAround_Exit;
	public event SageStateExitedDelegate _04_idle_hangAround_Exit
	{
		add
		{
			if (callback__04_idle_hangAround_Exit == null)
			{
				callback__04_idle_hangAround_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_04_idle_hangAround", callback__04_idle_hangAround_Exit);
			}
			else
			{
				callback__04_idle_hangAround_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_04_idle_hangAround", callback__04_idle_hangAround_Exit);
			}
		}
		remove { callback__04_idle_hangAround_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_04_idle_hangAround", callback__04_idle_hangAround_Exit); }
	}
	
	/// <summary>
	/// Adding a null handler leaves the combined delegate as it was, but the registration call
	/// still runs with that unchanged value.
	/// </summary>
	private SageStateEnteredDelegate callback__05_wakeDL_Enter;
	public event SageStateEnteredDelegate _05_wakeDL_Enter 
	{
		add
		{
			if (callback__05_wakeDL_Enter == null)
			{
				callback__05_wakeDL_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_05_wakeDL", callback__05_wakeDL_Enter);
			}
			else
			{
				callback__05_wakeDL_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_05_wakeDL", callback__05_wakeDL_Enter);
			}
		}
		remove { callback__05_wakeDL_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_05_wakeDL", callback__05_wakeDL_Enter); }
	}
	
	/// <summary>
	/// Enter and exit of one state are independent: clearing the _05_wakeDL exit handlers leaves
	/// the enter field and its last registration call untouched.
	/// </summary>
	private SageStateExitedDelegate callback__05_wakeDL_Exit;
	public event SageStateExitedDelegate _05_wakeDL_Exit
	{
		add
		{
			if (callback__05_wakeDL_Exit == null)
			{
				callback__05_wakeDL_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_05_wakeDL", callback__05_wakeDL_Exit);
			}
			else
			{
				callback__05_wakeDL_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_05_wakeDL", callback__05_wakeDL_Exit);
			}
		}
		remove { callback__05_wakeDL_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_05_wakeDL", callback__05_wakeDL_Exit); }
	}
	
	/// <summary>
	/// Adding a state by copying a block means changing the field name, event name and state string
	/// in all three calls of each accessor; a missed string passes the old state name.
	/// </summary>
	private SageStateEnteredDelegate callback__06_lookAround_Enter;
	public event SageStateEnteredDelegate _06_lookAround_Enter 
	{
		add
		{
			if (callback__06_lookAround_Enter == null)
			{
				callback__06_lookAround_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_06_lookAround", callback__06_lookAround_Enter);
			}
			else
			{
				callback__06_lookAround_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_06_lookAround", callback__06_lookAround_Enter);
			}
		}
		remove { callback__06_lookAround_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_06_lookAround", callback__06_lookAround_Enter); }
	}
	
	/// <summary>
	/// A handler added to _06_lookAround_Exit is passed to SetStateExitedDelegate under the state
	/// _06_lookAround and no other.
	/// </summary>
	private SageStateExitedDelegate callback__06_lookAround_Exit;
	public event SageStateExitedDelegate _06_lookAround_Exit
	{
		add
		{
			if (callback__06_lookAround_Exit == null)
			{
				callback__06_lookAround_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_06_lookAround", callback__06_lookAround_Exit);
			}
			else
			{
				callback__06_lookAround_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_06_lookAround", callback__06_lookAround_Exit);
			}
		}
		remove { callback__06_lookAround_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_06_lookAround", callback__06_lookAround_Exit); }
	}
	
	/// <summary>
	/// _07_light_torches and _11_light_torches share the text after their prefix but are separate
	/// states with separate fields, so subscribing to one never registers on the other.
	/// </summary>
	private SageStateEnteredDelegate callback__07_light_torches_Enter;
	public event SageStateEnteredDelegate _07_light_torches_Enter 
	{
		add
		{
			if (callback__07_light_torches_Enter == null)
			{
				callback__07_light_torches_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_07_light_torches", callback__07_light_torches_Enter);
			}
			else
			{
				callback__07_light_torches_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_07_light_torches", callback__07_light_torches_Enter);
			}
		}
		remove { callback__07_light_torches_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_07_light_torches", callback__07_light_torches_Enter); }
	}
	
	/// <summary>
	/// The _07_light_torches exit field is separate from the enter field, so subscribing to entry
	/// never adds a handler for exit.
	/// </summary>
	private SageStateExitedDelegate callback__07_light_torches_Exit;
	public event SageStateExitedDelegate _07_light_torches_Exit
	{
		add
		{
			if (callback__07_light_torches_Exit == null)
			{
				callback__07_light_torches_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_07_light_torches", callback__07_light_torches_Exit);
			}
			else
			{
				callback__07_light_torches_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_07_light_torches", callback__07_light_torches_Exit);
			}
		}
		remove { callback__07_light_torches_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_07_light_torches", callback__07_light_torches_Exit); }
	}
	
	/// <summary>
	/// _08_tap_2 and _08_tapOnGround are distinct states sharing the _08 prefix; each accessor pair
	/// passes only its own state string.
	/// </summary>
	private SageStateEnteredDelegate callback__08_tap_2_Enter;
	public event SageStateEnteredDelegate _08_tap_2_Enter 
	{
		add
		{
			if (callback__08_tap_2_Enter == null)
			{
				callback__08_tap_2_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_08_tap_2", callback__08_tap_2_Enter);
			}
			else
			{
				callback__08_tap_2_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_08_tap_2", callback__08_tap_2_Enter);
			}
		}
		remove { callback__08_tap_2_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_08_tap_2", callback__08_tap_2_Enter); }
	}
	
	/// <summary>
	/// Worked case for _08_tap_2 exit: with no handlers, adding H takes the null branch and passes
	/// H; a second add of G passes H+G.
	/// </summary>
	private SageStateExitedDelegate callback__08_tap_2_Exit;
	public event SageStateExitedDelegate _08_tap_2_Exit
	{
		add
		{
			if (callback__08_tap_2_Exit == null)
			{
				callback__08_tap_2_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_08_tap_2", callback__08_tap_2_Exit);
			}
			else
			{
				callback__08_tap_2_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_08_tap_2", callback__08_tap_2_Exit);
			}
		}
		remove { callback__08_tap_2_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_08_tap_2", callback__08_tap_2_Exit); }
	}
	
	private SageStateEnteredDelegate callback__08_tapOnGround_Enter;
	public event SageStateEnteredDelegate _08_tapOnGround_Enter 
	{
		add
		{
			if (callback__08_tapOnGround_Enter == null)
			{
				callback__08_tapOnGround_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_08_tapOnGround", callback__08_tapOnGround_Enter);
			}
			else
			{
				callback__08_tapOnGround_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_08_tapOnGround", callback__08_tapOnGround_Enter);
			}
		}
		remove { callback__08_tapOnGround_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_08_tapOnGround", callback__08_tapOnGround_Enter); }
	}
	
	/// <summary>
	/// Removing from _08_tapOnGround_Exit while it is already null leaves it null and still calls
	/// SetStateExitedDelegate with null.
	/// </summary>
	private SageStateExitedDelegate callback__08_tapOnGround_Exit;
	public event SageStateExitedDelegate _08_tapOnGround_Exit
	{
		add
		{
			if (callback__08_tapOnGround_Exit == null)
			{
				callback__08_tapOnGround_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_08_tapOnGround", callback__08_tapOnGround_Exit);
			}
			else
			{
				callback__08_tapOnGround_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_08_tapOnGround", callback__08_tapOnGround_Exit);
			}
		}
		remove { callback__08_tapOnGround_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_08_tapOnGround", callback__08_tapOnGround_Exit); }
	}
	
	/// <summary>
	/// The state string keeps the mixed case of _09_ISeeYou exactly as written and is passed
	/// unchanged in every call.
	/// </summary>
	private SageStateEnteredDelegate callback__09_ISeeYou_Enter;
	public event SageStateEnteredDelegate _09_ISeeYou_Enter 
	{
		add
		{
			if (callback__09_ISeeYou_Enter == null)
			{
				callback__09_ISeeYou_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_09_ISeeYou", callback__09_ISeeYou_Enter);
			}
			else
			{
				callback__09_ISeeYou_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_09_ISeeYou", callback__09_ISeeYou_Enter);
			}
		}
		remove { callback__09_ISeeYou_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_09_ISeeYou", callback__09_ISeeYou_Enter); }
	}
	
	/// <summary>
	/// The exit accessors for _09_ISeeYou must pass the same state string as the enter accessors,
	/// including its case.
	/// </summary>
	private SageStateExitedDelegate callback__09_ISeeYou_Exit;
	public event SageStateExitedDelegate _09_ISeeYou_Exit
	{
		add
		{
			if (callback__09_ISeeYou_Exit == null)
			{
				callback__09_ISeeYou_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_09_ISeeYou", callback__09_ISeeYou_Exit);
			}
			else
			{
				callback__09_ISeeYou_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_09_ISeeYou", callback__09_ISeeYou_Exit);
			}
		}
		remove { callback__09_ISeeYou_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_09_ISeeYou", callback__09_ISeeYou_Exit); }
	}
	
	/// <summary>
	/// _10_idle and _10_idle_2 are separate states, and handlers added to one are never combined
	/// with the other's field.
	/// </summary>
	private SageStateEnteredDelegate callback__10_idle_Enter;
	public event SageStateEnteredDelegate _10_idle_Enter 
	{
		add
		{
			if (callback__10_idle_Enter == null)
			{
				callback__10_idle_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_10_idle", callback__10_idle_Enter);
			}
			else
			{
				callback__10_idle_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_10_idle", callback__10_idle_Enter);
			}
		}
		remove { callback__10_idle_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_10_idle", callback__10_idle_Enter); }
	}
	
	/// <summary>
	/// Like every exit event here, _10_idle_Exit is declared with the SageStateExitedDelegate type,
	/// the type its field is passed as to SetStateExitedDelegate.
	/// </summary>
	private SageStateExitedDelegate callback__10_idle_Exit;
	public event SageStateExitedDelegate _10_idle_Exit
	{
		add
		{
			if (callback__10_idle_Exit == null)
			{
				callback__10_idle_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_10_idle", callback__10_idle_Exit);
			}
			else
			{
				callback__10_idle_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_10_idle", callback__10_idle_Exit);
			}
		}
		remove { callback__10_idle_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_10_idle", callback__10_idle_Exit); }
	}
	
	/// <summary>
	/// The _2 suffix makes _10_idle_2 a separate state string, so a handler meant for both _10_idle
	/// states has to be added to each.
	/// </summary>
	private SageStateEnteredDelegate callback__10_idle_2_Enter;
	public event SageStateEnteredDelegate _10_idle_2_Enter 
	{
		add
		{
			if (callback__10_idle_2_Enter == null)
			{
				callback__10_idle_2_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_10_idle_2", callback__10_idle_2_Enter);
			}
			else
			{
				callback__10_idle_2_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_10_idle_2", callback__10_idle_2_Enter);
			}
		}
		remove { callback__10_idle_2_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_10_idle_2", callback__10_idle_2_Enter); }
	}
	
	/// <summary>
	/// _10_idle_2_Exit has its own field, so exit handlers on _10_idle are not part of this
	/// registration.
	/// </summary>
	private SageStateExitedDelegate callback__10_idle_2_Exit;
	public event SageStateExitedDelegate _10_idle_2_Exit
	{
		add
		{
			if (callback__10_idle_2_Exit == null)
			{
				callback__10_idle_2_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_10_idle_2", callback__10_idle_2_Exit);
			}
			else
			{
				callback__10_idle_2_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_10_idle_2", callback__10_idle_2_Exit);
			}
		}
		remove { callback__10_idle_2_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_10_idle_2", callback__10_idle_2_Exit); }
	}
	
	/// <summary>
	/// The enter events of the two light_torches states have separate fields, so a handler meant
	/// for both must be added to each.
	/// </summary>
	private SageStateEnteredDelegate callback__11_light_torches_Enter;
	public event SageStateEnteredDelegate _11_light_torches_Enter 
	{
		add
		{
			if (callback__11_light_torches_Enter == null)
			{
				callback__11_light_torches_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_11_light_torches", callback__11_light_torches_Enter);
			}
			else
			{
				callback__11_light_torches_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_11_light_torches", callback__11_light_torches_Enter);
			}
		}
		remove { callback__11_light_torches_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_11_light_torches", callback__11_light_torches_Enter); }
	}
	
	/// <summary>
	/// Removing a handler from _11_light_torches_Exit never affects _07_light_torches_Exit, since
	/// each has its own field and state string.
	/// </summary>
	private SageStateExitedDelegate callback__11_light_torches_Exit;
	public event SageStateExitedDelegate _11_light_torches_Exit
	{
		add
		{
			if (callback__11_light_torches_Exit == null)
			{
				callback__11_light_torches_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_11_light_torches", callback__11_light_torches_Exit);
			}
			else
			{
				callback__11_light_torches_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_11_light_torches", callback__11_light_torches_Exit);
			}
		}
		remove { callback__11_light_torches_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_11_light_torches", callback__11_light_torches_Exit); }
	}
	
	/// <summary>
	/// _12_idle_cast and _12_idle_cast_2 are separate states with their own enter and exit fields.
	/// </summary>
	private SageStateEnteredDelegate callback__12_idle_cast_Enter;
	public event SageStateEnteredDelegate _12_idle_cast_Enter 
	{
		add
		{
			if (callback__12_idle_cast_Enter == null)
			{
				callback__12_idle_cast_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_12_idle_cast", callback__12_idle_cast_Enter);
			}
			else
			{
				callback__12_idle_cast_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_12_idle_cast", callback__12_idle_cast_Enter);
			}
		}
		remove { callback__12_idle_cast_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_12_idle_cast", callback__12_idle_cast_Enter); }
	}
	
	private SageStateExitedDelegate callback__12_idle_cast_Exit;
	public event SageStateExitedDelegate _12_idle_cast_Exit
	{
		add
		{
			if (callback__12_idle_cast_Exit == null)
			{
				callback__12_idle_cast_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_12_idle_cast", callback__12_idle_cast_Exit);
			}
			else
			{
				callback__12_idle_cast_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_12_idle_cast", callback__12_idle_cast_Exit);
			}
		}
		remove { callback__12_idle_cast_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_12_idle_cast", callback__12_idle_cast_Exit); }
	}
	
	/// <summary>
	/// Enter registration for _12_idle_cast_2 passes only its own combined delegate; handlers on
	/// _12_idle_cast are not included.
	/// </summary>
	private SageStateEnteredDelegate callback__12_idle_cast_2_Enter;
	public event SageStateEnteredDelegate _12_idle_cast_2_Enter 
	{
		add
		{
			if (callback__12_idle_cast_2_Enter == null)
			{
				callback__12_idle_cast_2_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_12_idle_cast_2", callback__12_idle_cast_2_Enter);
			}
			else
			{
				callback__12_idle_cast_2_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_12_idle_cast_2", callback__12_idle_cast_2_Enter);
			}
		}
		remove { callback__12_idle_cast_2_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_12_idle_cast_2", callback__12_idle_cast_2_Enter); }
	}
	
	/// <summary>
	/// Worked case: adding H and then G to _12_idle_cast_2_Exit and then removing H passes G alone.
	/// </summary>
	private SageStateExitedDelegate callback__12_idle_cast_2_Exit;
	public event SageStateExitedDelegate _12_idle_cast_2_Exit
	{
		add
		{
			if (callback__12_idle_cast_2_Exit == null)
			{
				callback__12_idle_cast_2_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_12_idle_cast_2", callback__12_idle_cast_2_Exit);
			}
			else
			{
				callback__12_idle_cast_2_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_12_idle_cast_2", callback__12_idle_cast_2_Exit);
			}
		}
		remove { callback__12_idle_cast_2_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_12_idle_cast_2", callback__12_idle_cast_2_Exit); }
	}
	
	/// <summary>
	/// _13_bigSlam carries the highest number prefix among the states here; like the others, its
	/// accessors only store and forward handlers.
	/// </summary>
	private SageStateEnteredDelegate callback__13_bigSlam_Enter;
	public event SageStateEnteredDelegate _13_bigSlam_Enter 
	{
		add
		{
			if (callback__13_bigSlam_Enter == null)
			{
				callback__13_bigSlam_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_13_bigSlam", callback__13_bigSlam_Enter);
			}
			else
			{
				callback__13_bigSlam_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "_13_bigSlam", callback__13_bigSlam_Enter);
			}
		}
		remove { callback__13_bigSlam_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "_13_bigSlam", callback__13_bigSlam_Enter); }
	}
	
	/// <summary>
	/// Worked case: adding H to _13_bigSlam_Exit and then removing H twice passes H, then null,
	/// then null again.
	/// </summary>
	private SageStateExitedDelegate callback__13_bigSlam_Exit;
	public event SageStateExitedDelegate _13_bigSlam_Exit
	{
		add
		{
			if (callback__13_bigSlam_Exit == null)
			{
				callback__13_bigSlam_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_13_bigSlam", callback__13_bigSlam_Exit);
			}
			else
			{
				callback__13_bigSlam_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "_13_bigSlam", callback__13_bigSlam_Exit);
			}
		}
		remove { callback__13_bigSlam_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "_13_bigSlam", callback__13_bigSlam_Exit); }
	}
	
	/// <summary>
	/// sleeping is the one state of the twenty whose name has no numeric prefix, and its string is
	/// passed as written.
	/// </summary>
	private SageStateEnteredDelegate callback_sleeping_Enter;
	public event SageStateEnteredDelegate sleeping_Enter 
	{
		add
		{
			if (callback_sleeping_Enter == null)
			{
				callback_sleeping_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "sleeping", callback_sleeping_Enter);
			}
			else
			{
				callback_sleeping_Enter += value;
				SetStateEnteredDelegate("Awake_StateMachine", "sleeping", callback_sleeping_Enter);
			}
		}
		remove { callback_sleeping_Enter -= value; SetStateEnteredDelegate("Awake_StateMachine", "sleeping", callback_sleeping_Enter); }
	}
	
	/// <summary>
	/// With sleeping_Exit the class exposes forty events, one enter and one exit for each of the
	/// twenty states.
	/// </summary>
	private SageStateExitedDelegate callback_sleeping_Exit;
	public event SageStateExitedDelegate sleeping_Exit
	{
		add
		{
			if (callback_sleeping_Exit == null)
			{
				callback_sleeping_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "sleeping", callback_sleeping_Exit);
			}
			else
			{
				callback_sleeping_Exit += value;
				SetStateExitedDelegate("Awake_StateMachine", "sleeping", callback_sleeping_Exit);
			}
		}
		remove { callback_sleeping_Exit -= value; SetStateExitedDelegate("Awake_StateMachine", "sleeping", callback_sleeping_Exit); }
	}
	
	#endregion
		
	#region Action Delegate Declarations

	#endregion

	#region Action Declarations

	#endregion

	#region Event Accessors

	#endregion
	
	#region Action Accessors

	#endregion
	
	#region Getter/Setters

	#endregion
	/// <summary>
	/// Holds the Sage float variable behind awake_cinematic; it stays null until DoAwake assigns
	/// it.
	/// </summary>
	private SageInternal.SageFloatVariable floatVar_awake_cinematic;	
	public float awake_cinematic
	{
		// Get and set go straight to the variable's Value, so before DoAwake, or when the lookup
		// did not yield a SageFloatVariable, both throw NullReferenceException.
		get { return floatVar_awake_cinematic.Value; }
		set { floatVar_awake_cinematic.Value = value; }
	}
	
	public override void Reset()
	{
		base.Reset();
		// Scans every loaded SageLibraryAsset, matching the name while ignoring case. The first
		// match wins and ends the loop, and with no match libraryAsset keeps what base.Reset left.
		foreach (SageLibraryAsset lib in Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset)))
		{
			if (lib.name.Equals("hord_EvilHand_awake", StringComparison.OrdinalIgnoreCase))
			{
				libraryAsset = lib;
				break;
			}	
		}
	}

	/// <summary>
	/// This must run before awake_cinematic is used, since it is the only place
	/// floatVar_awake_cinematic is assigned.
	/// </summary>
	public override void DoAwake()
	{
		base.DoAwake();
		// The name must match the library's variable, and the as cast leaves the field null when
		// the found variable is not a SageFloatVariable.
		floatVar_awake_cinematic = LibraryRuntime.FindVariable("awake_cinematic") as SageInternal.SageFloatVariable;
	}
}
} // Seltalia.Client
