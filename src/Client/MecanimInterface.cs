/*
 * Drives a Unity Animator through MecanimParameter enum values instead of strings. Init finds an
 * Animator in the given object's children and, on first success, fills three static tables shared
 * by every instance: each parameter's hash, its expected Animator type and its paired on_ trigger.
 * Each setter checks the Animator and the type table, writes the value by hash, then refreshes the
 * random parameter; a true Boolean also fires its paired trigger. Deactivate drops the Animator so
 * later setters do nothing.
 */
namespace Seltalia.Client {
	using System;

	using UnityEngine;

	using Seltalia.Shared;

	/// <summary>
	/// A wrapper around Unity's Mecanim (Animation) Controllers.
	/// </summary>
	public class MecanimInterface : ScriptableObject {

		public enum MecanimParameterType {
			Trigger,
			Boolean,
			Float,
			Int,
		}

		/// <summary>
		/// Animator hash of each parameter's lowercased name, indexed by the parameter's integer
		/// value; like the two tables below it is built once and shared by all instances.
		/// </summary>
		private static int[] map;
		/// <summary>
		/// Paired on_&lt;name&gt; trigger per parameter, or the parameter itself when the enum has
		/// no such value.
		/// </summary>
		private static MecanimParameter[] associatedTriggers;
		/// <summary>
		/// Expected Animator type per parameter, read by AssertType before every write.
		/// </summary>
		private static MecanimParameterType[] types;

		private Animator animator = null;
		private int randomTag = Animator.StringToHash("random");

		// Functions

		public MecanimInterface() {

		}

		public void Deactivate() {
			this.animator = null;
		}

		public void Init(GameObject go) {
			this.animator = go.GetComponentInChildren<Animator>();
			// Without an Animator the tables stay unfilled, but Set and SetTrigger return early on
			// the null Animator before reading them.
			if (this.animator == null) {
				Debug.LogError("AnimatorController created without valid Animator.");
				return;
			}

			FillProperties();
		}

		private static void FillProperties() {
			if (map == null) {
				// Each value's integer is used directly as the array index, so it must lie in 0 to
				// count-1.
				map = new int[ Enum<MecanimParameter>.GetNumberOfValues() ];
				foreach( MecanimParameter p in Enum<MecanimParameter>.GetValues() ) {
					var j = Convert.ToInt32(p);
					var q = Animator.StringToHash(p.ToString().ToLower());
					map[j] = q;
				}
			}
			if (associatedTriggers == null) {
				associatedTriggers = new MecanimParameter[Enum<MecanimParameter>.GetNumberOfValues()];
				foreach (MecanimParameter p in Enum<MecanimParameter>.GetValues()) {
					var j = Convert.ToInt32(p);
					var q = p.ToString().ToLower();
					MecanimParameter tempParameter;
					var tempstring = "on_" + q;
					// Without a matching on_ value the parameter points to itself, which
					// TriggerAssociatedTrigger treats as having no pair.
					if (!Enum<MecanimParameter>.TryParse(tempstring, out tempParameter)) {
						tempParameter = p;
					}
					associatedTriggers[j] = tempParameter;
				}
			}
			{
				// defaultType lives outside the loop, so a name like float_start sets the type for
				// itself and every later parameter in GetValues order until the next *_start name;
				// those before any marker stay Trigger. Example: a, boolean_start, b, float_start,
				// c gives Trigger, Boolean, Boolean, Float, Float.
				var defaultType = MecanimParameterType.Trigger;
				if (types == null) {
					types = new MecanimParameterType[Enum<MecanimParameter>.GetNumberOfValues()];
					foreach (MecanimParameter p in Enum<MecanimParameter>.GetValues()) {
						var j = Convert.ToInt32(p);
						var q = p.ToString().ToLower();
						foreach (MecanimParameterType type in Enum<MecanimParameterType>.GetValues()) {
							if (q == type.ToString().ToLower() + "_start") {
								defaultType = type;
							}
						}
						types[j] = defaultType;
					}
				}
			}
		}

		private static int IdOf( MecanimParameter parameter ) {
			return map[(int)parameter];
		}

		private static MecanimParameterType TypeOf(MecanimParameter parameter) {
			return types[(int)parameter];
		}

		private static bool AssertType( MecanimParameter parameter, MecanimParameterType type ) {
			if (TypeOf( parameter ) != type ) {
				Debug.LogWarning("Mecanim parameter " + parameter + " is of type " + TypeOf( parameter ) + " but is accessed as if it is of type " + type );
				return false;
			} else {
				return true;
			}
		}

		private void TriggerAssociatedTrigger( MecanimParameter parameter ) {
			var trigger = associatedTriggers[(int)parameter];
			if (trigger == parameter) { return; }
			SetTrigger( trigger );
		}

		private void OnParameterSet( MecanimParameter parameter ) {
			// Setting random calls back here and stops at this check, so the refresh does not
			// recurse.
			if (parameter != MecanimParameter.random ) {
				UpdateRandom();	
			}
		}

		private void UpdateRandom() {
			Set( MecanimParameter.random, RandomUtil.NextFloat() );
		}

		public void SetTrigger( MecanimParameter parameter ) {
			if (this.animator == null) { return; }
			if (!AssertType(parameter, MecanimParameterType.Trigger)) { return; }
			this.animator.SetTrigger( IdOf( parameter) );
			OnParameterSet( parameter );
		}

		public void Set( MecanimParameter parameter, bool value ) {
			if (this.animator == null) { return; }
			if (!AssertType(parameter,MecanimParameterType.Boolean)) { return; } 	// Do not execute if wrong type
			this.animator.SetBool( IdOf( parameter ), value );
			OnParameterSet( parameter );
			if (value) {
				// The paired trigger goes through SetTrigger, so it is type-checked and refreshes
				// random a second time.
				TriggerAssociatedTrigger( parameter ); // Trigger on_<parameter>
			}
		}

		public void Set( MecanimParameter parameter, float value ) {
			if (this.animator == null) { return; }
			if (!AssertType(parameter,MecanimParameterType.Float)) { return; } 	// Do not execute if wrong type
			this.animator.SetFloat( IdOf( parameter ), value );
			OnParameterSet( parameter );
		}

		public void Set( MecanimParameter parameter, float value, float dampTime, float deltaTime ) {
			if (this.animator == null) { return; }
			if (!AssertType(parameter,MecanimParameterType.Float)) { return; } 	// Do not execute if wrong type
			this.animator.SetFloat( IdOf( parameter ), value, dampTime, deltaTime );
			OnParameterSet( parameter );
		}

		public void Set( MecanimParameter parameter, int value ) {
			if (this.animator == null) { return; }
			if (!AssertType(parameter,MecanimParameterType.Int)) { return; } 	// Do not execute if wrong type
			this.animator.SetInteger( IdOf( parameter ), value );
			OnParameterSet( parameter );
		}

		public bool GetBool( MecanimParameter parameter ) {
			return this.animator.GetBool( IdOf( parameter ) );
		}



		// Helpers
		public void CrossFadeToWalk(float normalizedTime, bool force) {
			// With the weapon drawn and force false, nothing is faded; otherwise the walk state
			// matching the weapon flag is faded in on layer 0 with a 0.1 transition, starting at
			// normalizedTime.
			var weaponDrawn = this.GetBool( MecanimParameter.weapon_drawn );
			var tagWalk = "walk_normal";
			if (weaponDrawn) {
				if (!force) { return; }
				tagWalk = "walk_weapon_drawn";
			}
			this.animator.CrossFade( tagWalk, 0.1f, 0, normalizedTime );
		}

	}
}
