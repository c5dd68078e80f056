/*
 * Lets animation events drive this object's own Animator parameters by name, or relay a whole
 * event up the hierarchy as a message named by its string parameter.
 */
using UnityEngine;

namespace Seltalia.Client {
	public class MecanimSelfEventForwarder : MonoBehaviour {
		[System.NonSerialized]
		private Animator animator;
		
		private void Awake() {
			animator = GetComponent<Animator>();
		}
		
		private void MecanimSetTrigger(string name) {
			animator.SetTrigger(name);
		}

		private void MecanimSetBoolTrue(string name) {
			animator.SetBool(name, true);
		}
	
		private void MecanimSetBoolFalse(string name) {
			animator.SetBool(name, false);
		}
		
		private void MecanimUpwards(AnimationEvent e) {
			// Missing receivers are not an error; receivers get the whole event.
			SendMessageUpwards(e.stringParameter, e, SendMessageOptions.DontRequireReceiver);
		}
	}
}
