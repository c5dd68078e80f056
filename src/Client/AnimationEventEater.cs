using UnityEngine;

namespace Seltalia.Client
{
	//Class to eat animation events
	internal class AnimationEventEater : MonoBehaviour {
		private void animation_event(){}	//Eats animation Event
	}
}
