/*
 * Typed wrapper around the "AutoPlayLoopSage" Sage library, exposing entry into and exit from its
 * "idle" state on the "Default" layer as events. Each add or remove updates the multicast field
 * and hands the whole current delegate to Sage. Reset picks the library asset by name; DoAwake has
 * no variables to look up.
 */
using System;
using SageInternal;
using UnityEngine;

namespace Seltalia.Client {
	public abstract class AutoPlayLoopSage_BaseController : SeltaliaSageController {
		private SageStateEnteredDelegate callback_idle_Enter;
		public event SageStateEnteredDelegate idle_Enter {
			add {
				this.callback_idle_Enter += value;
				this.SetStateEnteredDelegate("Default", "idle", this.callback_idle_Enter);
			}
			remove {
				this.callback_idle_Enter -= value;
				this.SetStateEnteredDelegate("Default", "idle", this.callback_idle_Enter);
			}
		}
		private SageStateExitedDelegate callback_idle_Exit;
		public event SageStateExitedDelegate idle_Exit {
			add {
				this.callback_idle_Exit += value;
				this.SetStateExitedDelegate("Default", "idle", this.callback_idle_Exit);
			}
			remove {
				this.callback_idle_Exit -= value;
				this.SetStateExitedDelegate("Default", "idle", this.callback_idle_Exit);
			}
		}
		public override void Reset() {
			base.Reset();
			SageLibraryAsset[] array = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
			for (int i = 0; i < array.Length; i++) {
				// Case is ignored by current culture, and the first match wins.
				if (array[i].name.Equals("AutoPlayLoopSage", StringComparison.CurrentCultureIgnoreCase)) {
					this.libraryAsset = array[i];
					break;
				}
			}
		}
		public override void DoAwake() {
			base.DoAwake();
		}
	}
}
