/*
 * Poses a unit model found by name under this object, strips its gameplay behaviour, and then
 * removes this component. On start it finds the named child and, if a clip is set, samples that
 * clip onto the child to freeze a pose. It then clears the child's animation props, gives its
 * coloring an owner and disables it, and disables any minimap and navigation components on it. A
 * separate physics-step path pushes two bone rigidbodies toward offset points by force. Once a
 * bone is near enough, that path locks it in place with a joint, and one flag per side records
 * this.
 */
using Biped;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Poses a unit model found in the child hierarchy and disables its gameplay components.
	/// Requires a hierarchy:
	/// "char_HeroPeasant_AssetLink" => [Chest etc...]
	/// Does not require any script for this.
	/// </summary>
	public class TortureChamberRelax_AttachUnit : EvilBehaviour
	{
		public string attachmentName = "char_HeroPeasant_AssetLink";
		private GameObject attachment;

		public AnimationClip sampleAnimation;
		public float sampleNormalizedTime = 0.5f;

		#region joint positions
		public string leftHandName;
		public string rightHandName;

		public CommonBonePositionOffset leftAttachmentPoint;
		public CommonBonePositionOffset rightAttachmentPoint;

		public float attachForce = 40.0f;

		private bool leftFixiated;
		private bool rightFixiated;

		private Rigidbody leftBone;
		private Rigidbody rightBone;		
		#endregion

		#region starting
		protected override void EvilStart()
		{
			base.EvilStart();

			var attach = transform.FindChildRecursive(attachmentName);
			if (attach == null)
			{
				// Without the child there is nothing to pose, so the component is disabled rather
				// than continuing with a null attachment.
				LoggingBase<Object>.Fail(this, "Could not find attachmentName {0}. Nothing to torture.", attachmentName);
				enabled = false;
			}
			else
			{
				attachment = attach.gameObject;

				if (sampleAnimation != null)
				{
					sampleAnimation.SampleAnimation(attachment, sampleNormalizedTime);
				}

				var anims = attachment.GetComponent<AnimationPropsManager>();
				if (anims != null)
				{
					anims.SetProps(AnimationPropsEn.Nothing);
				}

				var coloring = attachment.GetComponent<UnitColoring>();
				if (coloring != null)
				{
					coloring.enabled = false;
					coloring.SetOwner(OwnerEn.AIAngryMonster15);
				}

				DisableIfPresent<MiniMapIcon>();
				DisableIfPresent<MiniMapIconProvider>();

				DisableIfPresent<ClientNavAgent>();

				// Removes this component in the same frame that the model is configured; the
				// changes made to the model's own components stay in place.
				DestroyImmediate(this);
			}
		}

		/// <summary>
		/// Looks up T on the attachment, not on this object, so it is only valid after attachment
		/// has been set in EvilStart.
		/// </summary>
		private void DisableIfPresent<T>() where T : MonoBehaviour
		{
			var miniMapIcon = attachment.GetComponent<T>();
			if (miniMapIcon != null)
			{
				miniMapIcon.enabled = false;
			}
		}
		#endregion

		#region torture attachment point away from desired position
		private void FixedUpdate()
		{
			if (!leftFixiated && MoveTo(leftAttachmentPoint, leftBone))
			{
				Fixiate(leftBone);
				leftFixiated = true;
			}

			if (!rightFixiated && MoveTo(rightAttachmentPoint, rightBone))
			{
				Fixiate(rightBone);
				rightFixiated = true;
			}
		}

		private bool MoveTo(CommonBonePositionOffset target, Rigidbody bone)
		{
			var delta = bone.transform.position;
			var targetPos = target.GetPosition(gameObject, CommonBones.None);

			var dx = targetPos - delta;
			// Holds the squared distance, not a force, so the 0.05 threshold is about 0.22 units:
			// an offset of 0.2 gives 0.04 and counts as reached.
			var force = dx.sqrMagnitude;

			if (force < 0.05f)
			{
				// close enough
				return true;
			}

			var physics = attachment.GetComponent<CharacterPhysics>();
			if (physics == null)
			{
				// as desired since we don't need to change something.
				return true;
			}

			var body = bone.GetComponent<Rigidbody>();

			// The pull grows with distance and model mass: an offset of (1,0,0), mass 2 and
			// attachForce 40 give 80 along x for that physics step.
			body.AddForce(physics.mass * dx * attachForce, ForceMode.Force);

			return false;
		}

		private void Fixiate(Rigidbody bone)
		{
			// Only the three linear axes are locked, so the bone can still rotate about the joint.
			var con = bone.gameObject.AddComponent<ConfigurableJoint>();
			con.xMotion = ConfigurableJointMotion.Locked;
			con.yMotion = ConfigurableJointMotion.Locked;
			con.zMotion = ConfigurableJointMotion.Locked;
		}
		#endregion
	}
}
