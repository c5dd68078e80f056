/*
 * Tracks living enemy units inside the trap's trigger volume, fed by TrapTriggerSender messages,
 * and keeps enemy_around true while any remain. A coroutine started in Start fires an idle trigger
 * every 3 to 6 seconds.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Seltalia.Client
{
	[AddComponentMenu ( "Sage/Game/TrapThresher_Sage_GameController" )]
	public class TrapThresher_Sage_GameController : TrapThresher_Sage_BaseController
	{
		List<CombatClient> entered = new List<CombatClient>();

		public override void DoAwake()
		{
			// Filled in before base.DoAwake, so the base sees the child Animation when the field
			// was left unset.
			if (animationTarget == null)
				animationTarget = GetComponentInChildren<Animation>();

			base.DoAwake();
		}

		public new void Start ()
		{
			base.Start ();
			StartCoroutine ( Idle () );
		}
		
		IEnumerator Idle ()
		{
			while ( true )
			{
				yield return new WaitForSeconds ( UnityEngine.Random.Range ( 3f, 6f ) );
				// Range(0, 3) returns 0, 1 or 2, so idle_attack fires one time in three.
				if ( UnityEngine.Random.Range ( 0, 3 ) == 0 )
					Trigger_idle_attack ();
				else
					Trigger_idle_animation ();
			}
		}

		void OnTrapTriggerEnter(Collider c)
		{
			if(c == null)
				return;
			var client = c.GetComponentInParent<CombatClient>();
			if(client == null) return;
			if(!client.Alive) return;
			var me = GetComponentInParent<CombatClient>();
			if(me == null) return;
			// Units with the same owner as this trap are ignored.
			if(OwnerClient.Get(me) == OwnerClient.Get(client)) return;
			
			entered.Add(client);
			
			enemy_around = true;
		}

		void OnTrapTriggerExit(Collider c)
		{
			// The unit is looked up the same way as in the enter handler, searching all
			// parents.
			var client = c == null ? null : c.GetComponentInParent<CombatClient>();
			entered.Remove(client);
		}

		public void Update(){
			for(int i = entered.Count - 1; i >= 0; i--)
			{
				// Destroyed units compare equal to null, so they are dropped along with dead ones.
				if(entered[i] == null || !entered[i].Alive)
					entered.RemoveAt(i);
			}

			enemy_around = entered.Count > 0;
		}
	}
}
