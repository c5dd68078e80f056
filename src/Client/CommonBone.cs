/*
 * Tags a transform with a CommonBones value, AboveHead by default, which can be read through Bone.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client {
	public class CommonBone : EvilBehaviour {
		[SerializeField]
		CommonBones commonBone = CommonBones.AboveHead;
		public CommonBones Bone {
			get {
				return this.commonBone;
			}
		}
	}
}
