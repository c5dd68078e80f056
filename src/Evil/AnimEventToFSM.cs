/*
 * Forwards an animation event's string parameter as an event to the assigned PlayMaker state
 * machine, if one is set.
 */
using UnityEngine;

namespace Seltalia.Evil {

	public class AnimEventToFSM : MonoBehaviour 
	{
		public PlayMakerFSM stateMachine;

		private void animation_event( AnimationEvent animEvent )
		{
			if( stateMachine == null )
				return;
			
			stateMachine.SendEvent(animEvent.stringParameter);
		}
	}

}
