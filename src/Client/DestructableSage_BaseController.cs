using UnityEngine;
using SageInternal;
using System;

namespace Seltalia.Client
{
	/// <summary>
	/// Base for the DestructableSage library wrapper: exposes its state events, the health variable
	/// and the hit trigger. Sage itself must be loaded with the matching library asset for the
	/// lookups in DoAwake to find anything.
	/// </summary>
	[AddComponentMenu("")]
	public abstract class DestructableSage_BaseController : SeltaliaSageController
	{
		#region Fields
		SageFloatVariable floatVar_health;
		SageTriggerVariable triggerVar_hit;
		
		private SageStateEnteredDelegate callback_Default_Enter;
		private SageStateExitedDelegate callback_Default_Exit;
		private SageStateEnteredDelegate callback_startup_Enter;
		private SageStateExitedDelegate callback_startup_Exit;
		private SageStateEnteredDelegate callback_full_Enter;
		private SageStateExitedDelegate callback_full_Exit;
		#endregion

		#region Callbacks
		/// <summary>
		/// Called by Sage when the 'better::Default' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate Default_Enter
		{
			add
			{
				// The combined delegate is handed to Sage again whenever a handler is added, so
				// Sage always holds the current set of handlers.
				if (callback_Default_Enter == null)
				{
					callback_Default_Enter += value;
					SetStateEnteredDelegate("better", "Default", callback_Default_Enter);
				}
				else
				{
					callback_Default_Enter += value;
					SetStateEnteredDelegate("better", "Default", callback_Default_Enter);
				}
			}
			remove
			{
				// The remaining handlers are handed to Sage again, replacing the earlier
				// registration.
				callback_Default_Enter -= value;
				SetStateEnteredDelegate("better", "Default", callback_Default_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'better::Default' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate Default_Exit
		{
			add
			{
				if (callback_Default_Exit == null)
				{
					callback_Default_Exit += value;
					SetStateExitedDelegate("better", "Default", callback_Default_Exit);
				}
				else
				{
					callback_Default_Exit += value;
					SetStateExitedDelegate("better", "Default", callback_Default_Exit);
				}
			}
			remove
			{
				callback_Default_Exit -= value;
				SetStateExitedDelegate("better", "Default", callback_Default_Exit);
			}
		}

		/// <summary>
		/// Called by Sage when the 'better::startup' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate startup_Enter
		{
			add
			{
				if (callback_startup_Enter == null)
				{
					callback_startup_Enter += value;
					SetStateEnteredDelegate("better", "startup", callback_startup_Enter);
				}
				else
				{
					callback_startup_Enter += value;
					SetStateEnteredDelegate("better", "startup", callback_startup_Enter);
				}
			}
			remove
			{
				callback_startup_Enter -= value;
				SetStateEnteredDelegate("better", "startup", callback_startup_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'better::startup' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate startup_Exit
		{
			add
			{
				if (callback_startup_Exit == null)
				{
					callback_startup_Exit += value;
					SetStateExitedDelegate("better", "startup", callback_startup_Exit);
				}
				else
				{
					callback_startup_Exit += value;
					SetStateExitedDelegate("better", "startup", callback_startup_Exit);
				}
			}
			remove
			{
				callback_startup_Exit -= value;
				SetStateExitedDelegate("better", "startup", callback_startup_Exit);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::full' state has been entered.
		/// </summary>
		public event SageStateEnteredDelegate full_Enter
		{
			add
			{
				if (callback_full_Enter == null)
				{
					callback_full_Enter += value;
					SetStateEnteredDelegate("Default", "full", callback_full_Enter);
				}
				else
				{
					callback_full_Enter += value;
					SetStateEnteredDelegate("Default", "full", callback_full_Enter);
				}
			}
			remove
			{
				callback_full_Enter -= value;
				SetStateEnteredDelegate("Default", "full", callback_full_Enter);
			}
		}

		/// <summary>
		/// Called by Sage when the 'Default::full' state has been exited.
		/// </summary>
		public event SageStateExitedDelegate full_Exit
		{
			add
			{
				// Same registration as Default_Enter. Note that this state
				// belongs to the 'Default' machine, not to 'better'.
				if (callback_full_Exit == null)
				{
					callback_full_Exit += value;
					SetStateExitedDelegate("Default", "full", callback_full_Exit);
				}
				else
				{
					callback_full_Exit += value;
					SetStateExitedDelegate("Default", "full", callback_full_Exit);
				}
			}
			remove
			{
				callback_full_Exit -= value;
				SetStateExitedDelegate("Default", "full", callback_full_Exit);
			}
		}
		#endregion

		#region Variables
		public Single health
		{
			get
			{
				// Throws a null reference if DoAwake has not yet run or if the library has no
				// float variable named "health".
				return this.floatVar_health.Value;
			}
			set
			{
				this.floatVar_health.Value = value;
			}
		}
		#endregion

		#region Trigger wrapper methods
		public void Trigger_hit()
		{
			// Like health, this depends on DoAwake having found a trigger variable named "hit".
			this.triggerVar_hit.Set();
		}
		#endregion

		/// <summary>
		/// Editor reset picks the first loaded library asset whose name matches case-insensitively.
		/// If none matches, libraryAsset is left as base.Reset set it.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			// Auto-set library asset
			SageLibraryAsset[] libraryAssets = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
			
			for (int i = 0; i < libraryAssets.Length; ++i)
			{
				if (libraryAssets[i].name.Equals("DestructableSage",System.StringComparison.CurrentCultureIgnoreCase))
				{
					this.libraryAsset = libraryAssets[i];
					break;
				}
			}
		}
		public override void DoAwake()
		{
			base.DoAwake();
			// The "as" casts yield null when a variable is missing or has a different type, and
			// the error surfaces only later, at use.
			this.floatVar_health = this.LibraryRuntime.FindVariable( "health" ) as SageFloatVariable;
			this.triggerVar_hit = this.LibraryRuntime.FindVariable( "hit" ) as SageTriggerVariable;
		}
	}
}
