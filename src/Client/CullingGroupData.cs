/*
 * Keeps a Unity CullingGroup's bounding-sphere array in step with a list of CullingSphereRef
 * handles, where each handle's index is its slot in that array. New handles take the next free
 * slot at the end. Deleting moves the last sphere into the freed slot with EraseSwapBack and
 * renumbers the handle that owned the last index to match. Freed handles go to a pool for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client {

	internal class CullingGroupData : IDisposable {
		private CullingGroupType groupType;
		private CullingGroup group;
		private List<CullingSphereRef> references;
		private List<CullingSphereRef> referencePool;
		private BoundingSphere[] spheresBuffer;

		public CullingGroupData(CullingGroupType groupType, CullingGroup group) {
			this.groupType = groupType;
			this.group = group;
			this.references = new List<CullingSphereRef>();
			this.referencePool = new List<CullingSphereRef>();
			// The group reads this array directly, so writes in SetSphere take effect without
			// another call; the visible count starts at zero.
			this.spheresBuffer = new BoundingSphere[32];
			group.SetBoundingSpheres(this.spheresBuffer);
			group.SetBoundingSphereCount(this.references.Count);
		}

		public void Dispose() {
			if (group != null) {
				group.Dispose();
				group = null;
			}
		}

		private CullingSphereRef GetFreeReference() {
			if (referencePool.Count > 0) {
				var reference = referencePool[referencePool.Count - 1];
				referencePool.RemoveAtUnsorted(referencePool.Count - 1);
				return reference;
			}
			return new CullingSphereRef();
		}

		/// <summary>
		/// The ref parameter clears the caller's variable, so a pooled handle cannot be used
		/// through it again.
		/// </summary>
		private void FreeReference(ref CullingSphereRef reference) {
			reference.index = -1;
			reference.onStateChanged = null;
			referencePool.Add(reference);
			reference = null;
		}

		public CullingSphereRef NewReference() {
			var reference = GetFreeReference();
			reference.group = this.groupType;
			reference.index = this.references.Count;
			reference.currentState = false;
			int newSpheresCount = this.references.Count + 1;
			// Array.Resize creates a new array, so it must be handed back to the group; adding the
			// 33rd sphere to a 32-slot buffer grows it to 66.
			if (newSpheresCount > this.spheresBuffer.Length) {
				Array.Resize(ref this.spheresBuffer, newSpheresCount * 2);
				group.SetBoundingSpheres(this.spheresBuffer);
			}
			this.references.Add(reference);
			group.SetBoundingSphereCount(this.references.Count);
			return reference;
		}

		public void DeleteReference(ref CullingSphereRef toDelete) {
			int lastReferenceIndex = references.Count - 1;
			// List order does not matter, because lookups go through each handle's index field,
			// not its list position.
			references.RemoveAtUnsorted(references.WorkingLastIndexOf(toDelete));

			// With five spheres and index 1 deleted, the handle holding index 4 takes index 1,
			// matching the sphere EraseSwapBack moves into slot 1.
			for (int i = 0; i < references.Count; i++) {
				CullingSphereRef reference = references[i];
				if (reference.index == lastReferenceIndex) {
					reference.index = toDelete.index;
					break;
				}
			}

			group.EraseSwapBack(toDelete.index);
			FreeReference(ref toDelete);
		}

		/// <summary>
		/// Linear search over all live handles.
		/// </summary>
		public CullingSphereRef GetReferenceTo(int index) {
			for (int i = 0; i < this.references.Count; i++) {
				CullingSphereRef reference = references[i];
				if (reference.index == index) {
					return reference;
				}
			}
			return null;
		}

		public void SetSphere(CullingSphereRef reference, Vector4 packedSphere) {
			// The Vector4 packs the center in xyz and the radius in w.
			spheresBuffer[reference.index] = new BoundingSphere(packedSphere);
		}
	}
}
