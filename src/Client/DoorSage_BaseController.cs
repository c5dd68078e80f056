using UnityEngine;
using SageInternal;
using System;

namespace Seltalia.Client
{
	/// <summary>
	/// Base for the DoorSage library wrapper: open-state enum, the die and hit triggers, and state
	/// events of the 'Default' machine.
	/// </summary>
	[AddComponentMenu("")]
	public abstract class DoorSage_BaseController : SeltaliaSageController
	{
		#region Fields
		SageEnumVariable enumVar_open;
		SageTriggerVariable triggerVar_die;
		SageTriggerVariable triggerVar_hit_back;
		SageTriggerVariable triggerVar_hit_front;
		
		private SageStateEnteredDelegate callback_closed_Enter;
		private SageStateExitedDelegate callback_closed_Exit;
		private SageStateEnteredDelegate callback_closing_back_Enter;
		private SageStateExitedDelegate callback_closing_back_Exit;
		private SageStateEnteredDelegate callback_closing_front_Enter;
		private SageStateExitedDelegate callback_closing_front_Exit;
		private SageStateEnteredDelegate callback_die_Enter;
		private SageStateExitedDelegate callback_die_Exit;
		private SageStateEnteredDelegate callback_opened_back_Enter;
		private SageStateExitedDelegate callback_opened_back_Exit;
		private SageStateEnteredDelegate callback_opened_front_Enter;
		private SageStateExitedDelegate callback_opened_front_Exit;
		private SageStateEnteredDelegate callback_opening_back_Enter;
		private SageStateExitedDelegate callback_opening_back_Exit;
		private SageStateEnteredDelegate callback_opening_front_Enter;
		private SageStateExitedDelegate callback_opening_front_Exit;
		#endregion

		#region Callbacks
		/// <summary>
		/// Called by Sage when the 'Default::closed' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate closed_Enter
		{
			add
			{
				// As in the Destructable wrapper, every add and remove re-registers the combined
				// delegate with Sage.
				callback_closed_Enter += value;
				SetStateEnteredDelegate("Default", "closed", callback_closed_Enter);
			}
			remove
			{
				callback_closed_Enter -= value;
				SetStateEnteredDelegate("Default", "closed", callback_closed_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::closed' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate closed_Exit
		{
			add
			{
				callback_closed_Exit += value;
				SetStateExitedDelegate("Default", "closed", callback_closed_Exit);
			}
			remove
			{
				callback_closed_Exit -= value;
				SetStateExitedDelegate("Default", "closed", callback_closed_Exit);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::closing_back' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate closing_back_Enter
		{
			add
			{
				callback_closing_back_Enter += value;
				SetStateEnteredDelegate("Default", "closing_back", callback_closing_back_Enter);
			}
			remove
			{
				callback_closing_back_Enter -= value;
				SetStateEnteredDelegate("Default", "closing_back", callback_closing_back_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::closing_back' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate closing_back_Exit
		{
			add
			{
				callback_closing_back_Exit += value;
				SetStateExitedDelegate("Default", "closing_back", callback_closing_back_Exit);
			}
			remove
			{
				callback_closing_back_Exit -= value;
				SetStateExitedDelegate("Default", "closing_back", callback_closing_back_Exit);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::closing_front' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate closing_front_Enter
		{
			add
			{
				callback_closing_front_Enter += value;
				SetStateEnteredDelegate("Default", "closing_front", callback_closing_front_Enter);
			}
			remove
			{
				callback_closing_front_Enter -= value;
				SetStateEnteredDelegate("Default", "closing_front", callback_closing_front_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::closing_front' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate closing_front_Exit
		{
			add
			{
				callback_closing_front_Exit += value;
				SetStateExitedDelegate("Default", "closing_front", callback_closing_front_Exit);
			}
			remove
			{
				callback_closing_front_Exit -= value;
				SetStateExitedDelegate("Default", "closing_front", callback_closing_front_Exit);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::die' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate die_Enter
		{
			add
			{
				callback_die_Enter += value;
				SetStateEnteredDelegate("Default", "die", callback_die_Enter);
			}
			remove
			{
				callback_die_Enter -= value;
				SetStateEnteredDelegate("Default", "die", callback_die_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::die' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate die_Exit
		{
			add
			{
				callback_die_Exit += value;
				SetStateExitedDelegate("Default", "die", callback_die_Exit);
			}
			remove
			{
				callback_die_Exit -= value;
				SetStateExitedDelegate("Default", "die", callback_die_Exit);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::opened_back' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate opened_back_Enter
		{
			add
			{
				callback_opened_back_Enter += value;
				SetStateEnteredDelegate("Default", "opened_back", callback_opened_back_Enter);
			}
			remove
			{
				callback_opened_back_Enter -= value;
				SetStateEnteredDelegate("Default", "opened_back", callback_opened_back_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::opened_back' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate opened_back_Exit
		{
			add
			{
				callback_opened_back_Exit += value;
				SetStateExitedDelegate("Default", "opened_back", callback_opened_back_Exit);
			}
			remove
			{
				callback_opened_back_Exit -= value;
				SetStateExitedDelegate("Default", "opened_back", callback_opened_back_Exit);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::opened_front' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate opened_front_Enter
		{
			add
			{
				callback_opened_front_Enter += value;
				SetStateEnteredDelegate("Default", "opened_front", callback_opened_front_Enter);
			}
			remove
			{
				callback_opened_front_Enter -= value;
				SetStateEnteredDelegate("Default", "opened_front", callback_opened_front_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::opened_front' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate opened_front_Exit
		{
			add
			{
				callback_opened_front_Exit += value;
				SetStateExitedDelegate("Default", "opened_front", callback_opened_front_Exit);
			}
			remove
			{
				callback_opened_front_Exit -= value;
				SetStateExitedDelegate("Default", "opened_front", callback_opened_front_Exit);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::opening_back' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate opening_back_Enter
		{
			add
			{
				callback_opening_back_Enter += value;
				SetStateEnteredDelegate("Default", "opening_back", callback_opening_back_Enter);
			}
			remove
			{
				callback_opening_back_Enter -= value;
				SetStateEnteredDelegate("Default", "opening_back", callback_opening_back_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::opening_back' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate opening_back_Exit
		{
			add
			{
				callback_opening_back_Exit += value;
				SetStateExitedDelegate("Default", "opening_back", callback_opening_back_Exit);
			}
			remove
			{
				callback_opening_back_Exit -= value;
				SetStateExitedDelegate("Default", "opening_back", callback_opening_back_Exit);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::opening_front' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate opening_front_Enter
		{
			add
			{
				callback_opening_front_Enter += value;
				SetStateEnteredDelegate("Default", "opening_front", callback_opening_front_Enter);
			}
			remove
			{
				callback_opening_front_Enter -= value;
				SetStateEnteredDelegate("Default", "opening_front", callback_opening_front_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::opening_front' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate opening_front_Exit
		{
			add
			{
				callback_opening_front_Exit += value;
				SetStateExitedDelegate("Default", "opening_front", callback_opening_front_Exit);
			}
			remove
			{
				callback_opening_front_Exit -= value;
				SetStateExitedDelegate("Default", "opening_front", callback_opening_front_Exit);
			}
		}
		#endregion

		#region Variables
		public SageDoorState open
		{
			get
			{
				// Casts the raw Int32 to SageDoorState. The Sage enum ordering must match
				// SageDoorState, or states get mixed up.
				return (SageDoorState)this.enumVar_open.Value;
			}
			set
			{
				this.enumVar_open.Value = (Int32)value;
			}
		}
		#endregion

		#region Trigger wrapper methods
		public void Trigger_die()
		{
			this.triggerVar_die.Set();
		}
		public void Trigger_hit_back()
		{
			this.triggerVar_hit_back.Set();
		}
		public void Trigger_hit_front()
		{
			this.triggerVar_hit_front.Set();
		}
		#endregion

		/// <summary>
		/// Binds the first loaded library asset named "DoorSage", matched case-insensitively.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			// Auto-set library asset
			SageLibraryAsset[] libraryAssets = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
			
			for (int i = 0; i < libraryAssets.Length; ++i)
			{
				if (libraryAssets[i].name.Equals("DoorSage",System.StringComparison.CurrentCultureIgnoreCase))
				{
					this.libraryAsset = libraryAssets[i];
					break;
				}
			}
		}
		public override void DoAwake()
		{
			base.DoAwake();
			// These are null if the library lacks a variable of this name and type. The accessors
			// would then throw.
			this.enumVar_open = this.LibraryRuntime.FindVariable( "open" ) as SageEnumVariable;
			this.triggerVar_die = this.LibraryRuntime.FindVariable( "die" ) as SageTriggerVariable;
			this.triggerVar_hit_back = this.LibraryRuntime.FindVariable( "hit_back" ) as SageTriggerVariable;
			this.triggerVar_hit_front = this.LibraryRuntime.FindVariable( "hit_front" ) as SageTriggerVariable;
		}
	}
}
