/*
 * Keeps detail prototypes as sub-assets of this list's own asset: adding one embeds it in that
 * asset and removing one destroys it, and both then mark the list as changed.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

namespace Seltalia.Client {
	public class DetailPrototypeList : ScriptableObject {
		[System.NonSerialized]
		private bool initialized;

		[SerializeField]
		public List<DetailPrototype> prototypes = new List<DetailPrototype>();

		private void OnEnable () {
			this.Init();
		}

		private void OnDisable () {
			this.DeInit();
		}

		public void Init () {
			if(this.initialized) {
				return;
			}

			this.initialized = true;
		}

		public void DeInit () {
			if(!this.initialized) {
				return;
			}

			this.initialized = false;
		}

		public void AddPrototype (DetailPrototype prototype) {
			this.prototypes.Add(prototype);
			AssetDatabase.AddObjectToAsset(prototype, this);
			UtilsClient.RobustSetDirty(this);
		}

		public void RemovePrototype (DetailPrototype prototype) {
			// A prototype that is not in the list is left alone and nothing is destroyed.
			if(!this.prototypes.Remove(prototype)) {
				return;
			}

			// Passing true allows asset data to be destroyed, so the sub-asset itself is deleted
			// and not only the loaded object.
			Object.DestroyImmediate(prototype, true);
			UtilsClient.RobustSetDirty(this);
		}
	}
}
