/*
 * Translates game actions into animator parameters by passing MecanimParameter member names,
 * obtained with ToString, to an AnimationStateMachine. One-shot actions set triggers, ongoing
 * states set bools, carried state sets an integer and walking sets a float. Die and Revive, like
 * DrawWeapon and SheatheWeapon, write the same bool with opposite values.
 */
using UnityEngine;

namespace Seltalia.Client
{
	public class AnimationInterface : ScriptableObject
	{
		AnimationStateMachine animator;
		
		/// <summary>
		/// The parameter name is the enum member's name, so the animator must define a parameter
		/// spelled exactly the same way.
		/// </summary>
		public void SetTriggerState(Seltalia.Shared.MecanimParameter state)
		{
			animator.SetTrigger(state.ToString());
		}

		public void SetBooleanState(Seltalia.Shared.MecanimParameter state, bool value)
		{
			animator.SetBool(state.ToString(), value);
		}

		public void SetModifierState(Seltalia.Shared.MecanimParameter state, bool value)
		{
			animator.SetBool(state.ToString(), value);
		}
		
		#region Walking
		
		/// <summary>
		/// A speed above zero sets walk true and writes walk_speed; zero or a negative speed only
		/// clears walk, leaving walk_speed at its last value.
		/// </summary>
		public void Walk(float speed, bool force)
		{
		    var hasSpeed = speed > 0f;
		    animator.SetBool(Seltalia.Shared.MecanimParameter.walk.ToString(), hasSpeed);
		    if(hasSpeed)
		    {
		        animator.SetFloat(Seltalia.Shared.MecanimParameter.walk_speed.ToString(), speed);
		    }
		}

		public void IdleOnce()
		{
			animator.SetTrigger(Seltalia.Shared.MecanimParameter.idle_animation.ToString());
		}
		#endregion
		
		#region Attack
		
		public void AttackOnce()
		{
			animator.SetTrigger(Seltalia.Shared.MecanimParameter.attack.ToString());
		}
		
		#endregion

		#region Worker
		
		public void BeatupWorker(bool state)
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.beatup_worker.ToString(), state);
		}

		/// <summary>
		/// Sent as its integer value, so the animator sees 0 for both Drop and Unset.
		/// </summary>
		public void SetCarriedState(CarriedState carriedState)
		{
			animator.SetInteger(Seltalia.Shared.MecanimParameter.carriedstate.ToString(), (int)carriedState);
		}
		#endregion
		
		#region Karavian Crew
		
		public void Dig(bool state)
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.dig.ToString(), state);
		}
		public void Flee(bool state)
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.fleeing.ToString(), state);
		}
		public void Fortify(bool state)
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.fortify.ToString(), state);
		}
		public void Praise(bool state)
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.praise.ToString(), state);
		}
		public void HealHospital(bool state)
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.heal_hospital.ToString(), state);
		}
		public void StaffRoom(bool state)
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.staff_room.ToString(), state);
		}
		public void Work(bool state)
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.work.ToString(), state);
		}
		
		#endregion
			
		#region Gameplay states

		public void Die()
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.dead.ToString(), true);
		}

		public void Revive()
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.dead.ToString(), false);
		}

		public void Stunned(bool state)
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.stunned.ToString(), state);
		}

		public void DrawWeapon()
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.weapon_drawn.ToString(), true);
		}

		public void SheatheWeapon()
		{
			animator.SetBool(Seltalia.Shared.MecanimParameter.weapon_drawn.ToString(), false);
		}
		#endregion
		
		#region Reset

		public void Reset()
		{
			animator.SetTrigger(Seltalia.Shared.MecanimParameter.reset.ToString());
		}
		
		#endregion
		
		/// <summary>
		/// Drop and Unset share the value 0, so once cast they cannot be told apart.
		/// </summary>
		public enum CarriedState
		{
			Drop		= 0,
			Unset		= 0,
			Transition	= 1,
			Carried		= 2,
			Falling		= 3
		}
	}
}
