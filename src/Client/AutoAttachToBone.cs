/*
 * Moves this object from its parent onto a named descendant bone at start, or from the context
 * menu, keeping its local offset and rotation so that offset is now relative to the bone.
 */
using UnityEngine;
using System.Linq;

namespace Seltalia.Client
{
	public class AutoAttachToBone : MonoBehaviour {
		// automatically transfers all spawned effects to a bone of the parent (ex. left hand bone)
		[SerializeField]
		string bone;

		[ContextMenu("Set Bone Attachment")]
		void Start()
		{
			if(this.transform.parent == null)
			{
				LoggingBase<Object>.Warn (this, "Cannot attach buff effect '{0}' to bone '{1}'. No Parent found.", this, this.bone);
				return;
			}
			// An empty bone name leaves the object where it is, with no warning.
			if(!string.IsNullOrEmpty(this.bone))
			{
				var target = this.transform.parent.gameObject;

				// The first object in the parent's hierarchy with exactly this name is used.
				var boneGo = target.GetSelfAndChildrenRecursive().FirstOrDefault(go => go.name == this.bone);
				if(boneGo != null)
				{
					var position = this.transform.localPosition;
					var rotation = this.transform.localRotation;
					// Local position and rotation are saved before reparenting and restored after,
					// so the offset stays relative to the new parent.
					this.transform.parent = boneGo.transform;
					this.transform.localPosition = position;
					this.transform.localRotation = rotation;
				}
				else
				{
					LoggingBase<Object>.Warn("Cannot attach buff effect '{0}' to bone '{1}' of target {2}. No such bone.", this, this.bone, target);
					return;
				}
			}
		}
	}
}
