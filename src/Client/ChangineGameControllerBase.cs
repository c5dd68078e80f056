/*
 * Computes broken as not alive or a nonzero deactivated value, both held in SynchFrom fields, and
 * passes it to the subclass's SetBrokenState. TestBroken carries SynchFrom tags for both
 * properties.
 */
using UnityEngine;

namespace Seltalia.Client
{
	abstract class ChangineGameControllerBase<T> : EvilBehaviour where T : SageController
	{
		[SynchFrom ( SynchableProperty.combatAlive ) ]
		bool alive;
		
		[SynchFrom ( SynchableProperty.combatDeactivated ) ]
		int deactivated;
		
		T controller;
		
		public T Controller {
			get {
				if ( controller == null )
				{
					controller = GetComponentInChildren<T> ();
				}
				return controller;
			}
		}
		
		[SynchFrom ( SynchableProperty.combatDeactivated ) ]
		[SynchFrom ( SynchableProperty.combatAlive ) ]
		void TestBroken ()
		{
			// Skipped while no child controller is found, so subclasses may use Controller freely.
			if ( Controller != null )
				SetBrokenState (!alive || (deactivated!=0));
		}

		protected abstract void SetBrokenState (bool broken);
	}
}
