/*
 * Owns one CullingGroupData per CullingGroupType, built on awake and disposed on destroy, and is
 * the entry point for adding, moving and removing spheres. Every group targets the main camera
 * with one distance band at 300. Unity's state-change events are routed by group type and sphere
 * index to the matching handle, which records the visibility and invokes its callback.
 */
using UnityEngine;

namespace Seltalia.Client {

	public class CullingGroupManager : EvilBehaviour {
		private CullingGroupData[] groups;

		protected override bool DeinitializationOnShutdown { get { return true; } }

		protected override void EvilAwake() {
			base.EvilAwake();
			InitGroups();
		}

		protected override void EvilDestroy() {
			base.EvilDestroy();
			for (int i = 0; i < groups.Length; i++) {
				groups[i].Dispose();
			}
			groups = null;
		}

		private void InitGroups() {
			int maxGroup = 0;
			// The array is sized by the largest enum value, so gaps are allowed: values 0, 1 and 4
			// give five groups.
			foreach (CullingGroupType type in Enum<CullingGroupType>.GetValues()) {
				maxGroup = Mathf.Max(maxGroup, (int)type);
			}
			int length = maxGroup + 1;

			groups = new CullingGroupData[length];
			for (int i = 0; i < length; i++) {
				var cullingGroup = new CullingGroup();
				// Copying into a local gives each lambda its own value; capturing the loop
				// variable i would share one variable across all iterations.
				var type = (CullingGroupType)i;
				// Every group reports its events as the group type matching its index.
				cullingGroup.onStateChanged += e => OnStateChanged(type, e);
				cullingGroup.SetDistanceReferencePoint(GodsCamera.mainCamera.transform);
				cullingGroup.targetCamera = GodsCamera.mainCamera;
				cullingGroup.SetBoundingDistances(new[] { 300f });
				cullingGroup.enabled = true;
				groups[i] = new CullingGroupData(type, cullingGroup);
			}
		}

		public void OnStateChanged(CullingGroupType group, CullingGroupEvent sphere) {
			var reference = groups[(int)group].GetReferenceTo(sphere.index);
			// currentState is only updated for handles that have a callback.
			if (reference != null && reference.onStateChanged != null) {
				reference.currentState = sphere.isVisible;
				reference.onStateChanged(sphere.isVisible);
			}
		}

		public void UpdateSphere(CullingSphereRef reference, Vector4 packedSphere) {
			groups[(int)reference.group].SetSphere(reference, packedSphere);
		}

		public CullingSphereRef AddSphere(CullingGroupType group, Vector4 packedSphere) {
			var reference = groups[(int)group].NewReference();
			UpdateSphere(reference, packedSphere);
			return reference;
		}

		public void DeleteSphere(ref CullingSphereRef toDelete) {
			// After EvilDestroy clears groups, deletes become no-ops.
			if (groups == null) {
				return;
			}
			groups[(int)toDelete.group].DeleteReference(ref toDelete);
		}
	}
}
