/*
 * Forwards this object's trigger enter and exit events to its parent as OnTrapTriggerEnter and
 * OnTrapTriggerExit messages.
 */
using UnityEngine;

namespace Seltalia.Client
{
	class TrapTriggerSender : MonoBehaviour
	{

		void OnTriggerEnter(Collider other)
		{
			transform.parent.SendMessage( "OnTrapTriggerEnter", other );
		}

		void OnTriggerExit(Collider other)
		{
			transform.parent.SendMessage( "OnTrapTriggerExit", other );
		}
	}
}
