/*
 * When an AssetLink creates its instance, puts the configured controller on the instance's
 * Animator and, if enabled, adds a MecanimSelfEventForwarder; a null instance or one without an
 * Animator is left alone.
 */
using UnityEngine;

namespace Seltalia.Client {
	public class AssetLinkRuntimControllerAssigner : MonoBehaviour, IAssetLinkCallbacks {
		[SerializeField]
		private RuntimeAnimatorController controller;
		[SerializeField]
		private bool addMecanimSelfEventForwarder;
		public void OnAssetLinkCreated(AssetLink owner, GameObject instance) {
			if (instance != null) {
				Animator animator = instance.GetComponent<Animator>();
				if (animator != null) {
					animator.runtimeAnimatorController = this.controller;
					if (this.addMecanimSelfEventForwarder) {
						animator.GetOrAddComponent<MecanimSelfEventForwarder>();
					}
				}
			}
		}
	}
}
