/*
 * Typed wrapper around the "ArenaSage" Sage library. It exposes entry and exit events for the
 * states hidden, hit1, hit2, in and out of the "Default" layer, the float variable "trainee" as a
 * bool, and the trigger "hit". Each event keeps a multicast delegate field and hands the whole
 * current delegate to Sage after every add or remove. Reset picks the library asset by name, and
 * DoAwake looks up the variables, which trainee and Trigger_hit need to be set.
 */
using System;
using SageInternal;
using UnityEngine;

namespace Seltalia.Client {
	public abstract class ArenaSage_BaseController : SeltaliaSageController {
		/// <summary>
		/// Null when the library has no float variable named "trainee", since the lookup casts with
		/// as.
		/// </summary>
		private SageFloatVariable boolVar_trainee;
		private SageTriggerVariable triggerVar_hit;

		private SageStateEnteredDelegate callback_hidden_Enter;
		public event SageStateEnteredDelegate hidden_Enter {
			add {
				// The delegate is registered with Sage on the first subscriber, and registered again
				// whenever later ones join the same multicast field.
				if (this.callback_hidden_Enter == null) {
					this.callback_hidden_Enter += value;
					this.SetStateEnteredDelegate("Default", "hidden", this.callback_hidden_Enter);
				} else {
					this.callback_hidden_Enter += value;
					this.SetStateEnteredDelegate("Default", "hidden", this.callback_hidden_Enter);
				}
			}
			remove {
				// Removing a handler registers the updated field with Sage; removing the last one
				// leaves the field null, so the next add registers again.
				this.callback_hidden_Enter -= value;
				this.SetStateEnteredDelegate("Default", "hidden", this.callback_hidden_Enter);
			}
		}
		/// <summary>
		/// Same pattern as hidden_Enter, for leaving "hidden"; after the last remove the null field
		/// is passed to Sage as is.
		/// </summary>
		private SageStateExitedDelegate callback_hidden_Exit;
		public event SageStateExitedDelegate hidden_Exit {
			add {
				if (this.callback_hidden_Exit == null) {
					this.callback_hidden_Exit += value;
					this.SetStateExitedDelegate("Default", "hidden", this.callback_hidden_Exit);
				} else {
					this.callback_hidden_Exit += value;
					this.SetStateExitedDelegate("Default", "hidden", this.callback_hidden_Exit);
				}
			}
			remove {
				this.callback_hidden_Exit -= value;
				this.SetStateExitedDelegate("Default", "hidden", this.callback_hidden_Exit);
			}
		}
		/// <summary>
		/// Entry into state "hit1".
		/// </summary>
		private SageStateEnteredDelegate callback_hit1_Enter;
		public event SageStateEnteredDelegate hit1_Enter {
			add {
				if (this.callback_hit1_Enter == null) {
					this.callback_hit1_Enter += value;
					this.SetStateEnteredDelegate("Default", "hit1", this.callback_hit1_Enter);
				} else {
					this.callback_hit1_Enter += value;
					this.SetStateEnteredDelegate("Default", "hit1", this.callback_hit1_Enter);
				}
			}
			remove {
				this.callback_hit1_Enter -= value;
				this.SetStateEnteredDelegate("Default", "hit1", this.callback_hit1_Enter);
			}
		}
		/// <summary>
		/// Exit from state "hit1".
		/// </summary>
		private SageStateExitedDelegate callback_hit1_Exit;
		public event SageStateExitedDelegate hit1_Exit {
			add {
				if (this.callback_hit1_Exit == null) {
					this.callback_hit1_Exit += value;
					this.SetStateExitedDelegate("Default", "hit1", this.callback_hit1_Exit);
				} else {
					this.callback_hit1_Exit += value;
					this.SetStateExitedDelegate("Default", "hit1", this.callback_hit1_Exit);
				}
			}
			remove {
				this.callback_hit1_Exit -= value;
				this.SetStateExitedDelegate("Default", "hit1", this.callback_hit1_Exit);
			}
		}
		/// <summary>
		/// Entry into state "hit2".
		/// </summary>
		private SageStateEnteredDelegate callback_hit2_Enter;
		public event SageStateEnteredDelegate hit2_Enter {
			add {
				if (this.callback_hit2_Enter == null) {
					this.callback_hit2_Enter += value;
					this.SetStateEnteredDelegate("Default", "hit2", this.callback_hit2_Enter);
				} else {
					this.callback_hit2_Enter += value;
					this.SetStateEnteredDelegate("Default", "hit2", this.callback_hit2_Enter);
				}
			}
			remove {
				this.callback_hit2_Enter -= value;
				this.SetStateEnteredDelegate("Default", "hit2", this.callback_hit2_Enter);
			}
		}
		/// <summary>
		/// Exit from state "hit2".
		/// </summary>
		private SageStateExitedDelegate callback_hit2_Exit;
		public event SageStateExitedDelegate hit2_Exit {
			add {
				if (this.callback_hit2_Exit == null) {
					this.callback_hit2_Exit += value;
					this.SetStateExitedDelegate("Default", "hit2", this.callback_hit2_Exit);
				} else {
					this.callback_hit2_Exit += value;
					this.SetStateExitedDelegate("Default", "hit2", this.callback_hit2_Exit);
				}
			}
			remove {
				this.callback_hit2_Exit -= value;
				this.SetStateExitedDelegate("Default", "hit2", this.callback_hit2_Exit);
			}
		}
		/// <summary>
		/// Entry into state "in".
		/// </summary>
		private SageStateEnteredDelegate callback_in_Enter;
		public event SageStateEnteredDelegate in_Enter {
			add {
				if (this.callback_in_Enter == null) {
					this.callback_in_Enter += value;
					this.SetStateEnteredDelegate("Default", "in", this.callback_in_Enter);
				} else {
					this.callback_in_Enter += value;
					this.SetStateEnteredDelegate("Default", "in", this.callback_in_Enter);
				}
			}
			remove {
				this.callback_in_Enter -= value;
				this.SetStateEnteredDelegate("Default", "in", this.callback_in_Enter);
			}
		}
		/// <summary>
		/// Exit from state "in".
		/// </summary>
		private SageStateExitedDelegate callback_in_Exit;
		public event SageStateExitedDelegate in_Exit {
			add {
				if (this.callback_in_Exit == null) {
					this.callback_in_Exit += value;
					this.SetStateExitedDelegate("Default", "in", this.callback_in_Exit);
				} else {
					this.callback_in_Exit += value;
					this.SetStateExitedDelegate("Default", "in", this.callback_in_Exit);
				}
			}
			remove {
				this.callback_in_Exit -= value;
				this.SetStateExitedDelegate("Default", "in", this.callback_in_Exit);
			}
		}
		/// <summary>
		/// Entry into state "out".
		/// </summary>
		private SageStateEnteredDelegate callback_out_Enter;
		public event SageStateEnteredDelegate out_Enter {
			add {
				if (this.callback_out_Enter == null) {
					this.callback_out_Enter += value;
					this.SetStateEnteredDelegate("Default", "out", this.callback_out_Enter);
				} else {
					this.callback_out_Enter += value;
					this.SetStateEnteredDelegate("Default", "out", this.callback_out_Enter);
				}
			}
			remove {
				this.callback_out_Enter -= value;
				this.SetStateEnteredDelegate("Default", "out", this.callback_out_Enter);
			}
		}
		/// <summary>
		/// Exit from state "out".
		/// </summary>
		private SageStateExitedDelegate callback_out_Exit;
		public event SageStateExitedDelegate out_Exit {
			add {
				if (this.callback_out_Exit == null) {
					this.callback_out_Exit += value;
					this.SetStateExitedDelegate("Default", "out", this.callback_out_Exit);
				} else {
					this.callback_out_Exit += value;
					this.SetStateExitedDelegate("Default", "out", this.callback_out_Exit);
				}
			}
			remove {
				this.callback_out_Exit -= value;
				this.SetStateExitedDelegate("Default", "out", this.callback_out_Exit);
			}
		}
		/// <summary>
		/// Written as 1 or 0 and read as true only above 0.01, so a value such as 0.005 set by the
		/// library reads as false.
		/// </summary>
		public bool trainee {
			get {
				return this.boolVar_trainee.Value > 0.01f;
			}
			set {
				this.boolVar_trainee.Value = value ? 1f : 0f;
			}
		}
		/// <summary>
		/// Sets the Sage trigger "hit"; the state changes it causes are defined in the library
		/// asset.
		/// </summary>
		public void Trigger_hit() {
			this.triggerVar_hit.Set();
		}
		/// <summary>
		/// Scans every loaded SageLibraryAsset, including ones outside scenes, and keeps the first
		/// whose name equals "ArenaSage" under current-culture case-insensitive comparison; with no
		/// match, libraryAsset stays as base.Reset left it.
		/// </summary>
		public override void Reset() {
			base.Reset();
			SageLibraryAsset[] array = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
			for (int i = 0; i < array.Length; i++) {
				if (array[i].name.Equals("ArenaSage", StringComparison.CurrentCultureIgnoreCase)) {
					this.libraryAsset = array[i];
					break;
				}
			}
		}
		public override void DoAwake() {
			base.DoAwake();
			// A missing name or a variable of another type leaves the field null.
			this.boolVar_trainee = (base.LibraryRuntime.FindVariable("trainee") as SageFloatVariable);
			this.triggerVar_hit = (base.LibraryRuntime.FindVariable("hit") as SageTriggerVariable);
		}
	}
}
