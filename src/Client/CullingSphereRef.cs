/*
 * Handle to one culling sphere: group, slot, last visibility, callback.
 */
using System;

namespace Seltalia.Client {

	public class CullingSphereRef {
		public bool currentState;
		public Action<bool> onStateChanged;
		public CullingGroupType group;
		public int index;
	}
}
