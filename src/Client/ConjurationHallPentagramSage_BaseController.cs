/*
 * Typed wrapper around the "ConjurationHallPentagramSage" Sage library. It offers events for
 * entering and leaving its "eat" and "start" states on the "Default" layer, and setters for two
 * triggers. Each event add or remove updates the multicast field and hands the whole current
 * delegate to Sage. Reset picks the library asset by name, and DoAwake looks up both triggers,
 * which the Trigger methods need to be set.
 */
using System;
using SageInternal;
using UnityEngine;

namespace Seltalia.Client {
	public abstract class ConjurationHallPentagramSage_BaseController : SeltaliaSageController {
		/// <summary>
		/// Null when the library lacks a trigger of that name, since the lookup casts with as.
		/// </summary>
		private SageTriggerVariable triggerVar_trigger_cast;
		private SageTriggerVariable triggerVar_trigger_cast_end;

		private SageStateEnteredDelegate callback_eat_Enter;
		public event SageStateEnteredDelegate eat_Enter {
			add {
				this.callback_eat_Enter += value;
				this.SetStateEnteredDelegate("Default", "eat", this.callback_eat_Enter);
			}
			remove {
				this.callback_eat_Enter -= value;
				this.SetStateEnteredDelegate("Default", "eat", this.callback_eat_Enter);
			}
		}
		private SageStateExitedDelegate callback_eat_Exit;
		public event SageStateExitedDelegate eat_Exit {
			add {
				this.callback_eat_Exit += value;
				this.SetStateExitedDelegate("Default", "eat", this.callback_eat_Exit);
			}
			remove {
				this.callback_eat_Exit -= value;
				this.SetStateExitedDelegate("Default", "eat", this.callback_eat_Exit);
			}
		}
		private SageStateEnteredDelegate callback_start_Enter;
		public event SageStateEnteredDelegate start_Enter {
			add {
				this.callback_start_Enter += value;
				this.SetStateEnteredDelegate("Default", "start", this.callback_start_Enter);
			}
			remove {
				this.callback_start_Enter -= value;
				this.SetStateEnteredDelegate("Default", "start", this.callback_start_Enter);
			}
		}
		private SageStateExitedDelegate callback_start_Exit;
		public event SageStateExitedDelegate start_Exit {
			add {
				this.callback_start_Exit += value;
				this.SetStateExitedDelegate("Default", "start", this.callback_start_Exit);
			}
			remove {
				this.callback_start_Exit -= value;
				this.SetStateExitedDelegate("Default", "start", this.callback_start_Exit);
			}
		}
		/// <summary>
		/// Sets trigger_cast; the state changes that follow are defined in the library asset.
		/// </summary>
		public void Trigger_trigger_cast() {
			this.triggerVar_trigger_cast.Set();
		}
		public void Trigger_trigger_cast_end() {
			this.triggerVar_trigger_cast_end.Set();
		}
		public override void Reset() {
			base.Reset();
			// Scans every loaded SageLibraryAsset, including ones outside scenes, and keeps the
			// first whose name matches under current-culture case-insensitive comparison; with no
			// match, libraryAsset stays as base.Reset set it.
			SageLibraryAsset[] array = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
			for (int i = 0; i < array.Length; i++) {
				if (array[i].name.Equals("ConjurationHallPentagramSage", StringComparison.CurrentCultureIgnoreCase)) {
					this.libraryAsset = array[i];
					break;
				}
			}
		}
		public override void DoAwake() {
			base.DoAwake();
			this.triggerVar_trigger_cast = (base.LibraryRuntime.FindVariable("trigger_cast") as SageTriggerVariable);
			this.triggerVar_trigger_cast_end = (base.LibraryRuntime.FindVariable("trigger_cast_end") as SageTriggerVariable);
		}
	}
}
