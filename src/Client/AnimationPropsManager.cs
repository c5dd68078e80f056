/*
 * Shows one group of props on a character at a time, chosen by an AnimationPropsEn value. An entry
 * is either a plain Transform, found under the model by bone path in AssignProps, or an attachment
 * of the sibling AssetLinkAttachements, addressed by the index Init resolves from assetLinkId.
 * EvilAwake seeds startProp from idleProp, and EvilStart runs Init, resolves paths and applies
 * startProp. SetProps calls made before attachments exist only record the request.
 * OnAssetLinkCreatedLate replays the awake and start steps once an asset instance appears.
 */
using System;
using Seltalia.Shared;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Client {
	[DisallowMultipleComponent]
	public class AnimationPropsManager : EvilBehaviour, IAssetLinkCallbackLate {
		[System.Serializable]
		public class Entry {
			[SerializeField]
			public AnimationPropsEn propEn;
			[SerializeField]
			public string assetLinkId;
			/// <summary>
			/// Set only by Init and not serialized, so it is meaningful only after Init has run in
			/// the current session.
			/// </summary>
			[NonSerialized]
			internal int assetLinkIdId;
			[Tooltip("Bone path if the prop is already exported in the FBX")]
			[SerializeField]
			public string propPath;
			[SerializeField]
			public Transform prop;
		}
		[SerializeField]
		public Entry[] allProps;
		[SerializeField]
		public AnimationPropsEn idleProp = AnimationPropsEn.Weapon;
		[SerializeField]
		public AnimationPropsEn workingProp;
		[NonSerialized]
		protected AssetLinkAttachements assetLinkAttachments;
		protected AnimationPropsEn startProp;
		/// <summary>
		/// Scratch lists reused by every SetProps call and emptied at its end.
		/// </summary>
		List<int> assetLinksToActivate = new List<int>();
		List<int> assetLinksToDeactivate = new List<int>();
		protected override void EvilAwake() {
			base.EvilAwake();

			this.startProp = this.idleProp;
		}
		protected override void EvilStart() {
			base.EvilStart();
            this.Init();

			AnimationPropsManager.AssignProps(this.GetBaseTransform(), this.allProps);
			this.SetProps(this.startProp);
		}
		void Init() {
			this.assetLinkAttachments = this.GetComponent<AssetLinkAttachements>();
			if (this.assetLinkAttachments != null) {
				this.assetLinkAttachments.CacheComponents();
			}

			LoggingBase<UnityEngine.Object>.Assert(this, (this.assetLinkAttachments != null) || this.allProps.All(a => string.IsNullOrEmpty(a.assetLinkId)), "AnimationPropsManager needs an AssetLinkAttachments component");
			for (int i = 0; i < this.allProps.Length; ++i) {
				if (!string.IsNullOrEmpty(this.allProps[i].assetLinkId)) {
					this.allProps[i].assetLinkIdId = this.assetLinkAttachments.GetIndexOfBase(this.allProps[i].assetLinkId);
				}
			}
		}
		/// <summary>
		/// Fills prop only for entries that have none yet but do have a path, so repeated calls
		/// retry only failed lookups; a null base, as when the asset instance is not spawned yet,
		/// skips everything.
		/// </summary>
		public static void AssignProps(Transform baseTransform, Entry[] allProps) {
			if (baseTransform == null) {
				return;
			}
			for (int i = 0; i < allProps.Length; ++i) {
				if (allProps[i].prop != null) {
					continue;
				}
				if (string.IsNullOrEmpty(allProps[i].propPath)) {
					continue;
				}
				allProps[i].prop = baseTransform.FindChild(allProps[i].propPath);
				if (allProps[i].prop == null) {
					LoggingBase<UnityEngine.Object>.Warn(baseTransform, "Could not find prop '{0}' for {1}", allProps[i].propEn, baseTransform.name);
				}
			}
		}
		public Transform GetBaseTransform() {
			AssetLink link = this.GetComponent<AssetLink>();
			GameObject asset = (link != null) ? link.GetAssetInstance() : this.gameObject;
			if (asset == null) {
				return null;
			}
			return asset.transform;
		}

		/// <summary>
		/// Shows every entry whose propEn equals props and hides the rest. Example: entries Weapon
		/// (link 2), Tool (link 2) and Torch (plain), called with Weapon: index 2 is queued to
		/// activate, Tool queues 2 to deactivate if it is active, the activation pass removes 2
		/// from that queue so it stays on, and Torch is hidden.
		/// </summary>
		public virtual void SetProps(AnimationPropsEn props) {
			if (!Application.isPlaying) {
				// In edit mode EvilStart has not run, so the component and indices are resolved
				// here first.
				this.Init();
			}

			var sageHelper = this.GetComponent<SageControllerHelper>();
			if (sageHelper != null && sageHelper.debugLogEvents) {
				LoggingBase<UnityEngine.Object>.Info(this, Time.frameCount + ": SetProps(" + props + ")");
			}

			// Without attachments the request is stored for EvilStart to apply; entries that need
			// them are not shown or hidden now, while a manager with only plain props toggles them.
			if (this.assetLinkAttachments == null) {
				this.startProp = props;
				if (this.allProps.Any(a => !string.IsNullOrEmpty(a.assetLinkId))) {
					return;
				}
			}

			for (int i = 0; i < this.allProps.Length; ++i) {
				if (!string.IsNullOrEmpty(this.allProps[i].assetLinkId)) {
					if (this.allProps[i].propEn == props) {
						this.assetLinksToActivate.AddUnique(this.allProps[i].assetLinkIdId);
					} else if (this.assetLinkAttachments.IsActive(this.allProps[i].assetLinkIdId)) {
						this.assetLinksToDeactivate.AddUnique(this.allProps[i].assetLinkIdId);
					}
					continue;
				}
				if (this.allProps[i].prop != null) {
					this.allProps[i].prop.gameObject.SetActive(this.allProps[i].propEn == props);
					continue;
				}
			}
			// Activating first and stripping each activated index from the deactivate list keeps
			// an attachment shared by several entries on whenever any of them should show.
			for (int i = 0; i < this.assetLinksToActivate.Count; ++i) {
				this.assetLinkAttachments.Activate(this.assetLinksToActivate[i]);
				this.assetLinksToDeactivate.Remove(this.assetLinksToActivate[i]);
			}
			for (int i = 0; i < this.assetLinksToDeactivate.Count; ++i) {
				this.assetLinkAttachments.Deactivate(this.assetLinksToDeactivate[i]);
			}
			this.assetLinksToActivate.Clear();
			this.assetLinksToDeactivate.Clear();
		}
		[ContextMenu("Show Prop: Weapon")]
		void _Editor_ShowProp_Weapon() {
			AssignProps(GetBaseTransform(), this.allProps);
			SetProps(AnimationPropsEn.Weapon);
		}
		/// <summary>
		/// Replays EvilAwake and EvilStart on the owner's manager, so bone paths are resolved
		/// against the new instance; EvilAwake resets startProp to idleProp, so a group recorded
		/// earlier is replaced.
		/// </summary>
		public void OnAssetLinkCreatedLate(AssetLink owner, GameObject instance) {
			var eigenManager = owner.GetComponent<AnimationPropsManager>();
			if (eigenManager != null) {
				eigenManager.EvilAwake();
				eigenManager.EvilStart();
			}
		}
		/// <summary>
		/// Reads the world pose and visual variation of the first attachment entry for prop;
		/// plain-transform entries are skipped. Returns false, with zero, identity and 0 in the
		/// outputs, when attachments are missing or no attachment entry matches.
		/// </summary>
		public bool FindPositionAndVariation(AnimationPropsEn prop, out Vector3 pos, out Quaternion rot, out int variation) {
			pos = Vector3.zero;
			rot = Quaternion.identity;
			variation = 0;
			if (assetLinkAttachments == null) {
				return false;
			}
			for (int i = 0; i < this.allProps.Length; ++i) {
				if (this.allProps[i].propEn != prop) {
					continue;
				}
				if (string.IsNullOrEmpty(this.allProps[i].assetLinkId)) {
					continue;
				}
				int id = this.allProps[i].assetLinkIdId;
				var attachments = this.assetLinkAttachments.attachments;
				// The first matching entry decides: a bad index or an unspawned instance returns
				// false without trying later matches.
				if (attachments == null || id < 0 || id >= attachments.Length) {
					return false;
				}
				var attachment = attachments[id];
				if (attachment.instance == null) {
					return false;
				}
				pos = attachment.instance.transform.position;
				rot = attachment.instance.transform.rotation;

				// Looks on the attachment itself, then on the instance of an AssetLink on it; with
				// neither, variation stays 0 but the result is still true.
				VisualRepresentationController visRep = attachment.instance.GetComponent<VisualRepresentationController>();
				if (visRep == null) {
					var assetLink = attachment.instance.GetComponent<AssetLink>();
					if (assetLink != null && assetLink.GetAssetInstance() != null) {
						visRep = assetLink.GetAssetInstance().GetComponent<VisualRepresentationController>();
					}
				}
				if (visRep != null) {
					variation = visRep.CurrentRepresentation;
				}

				return true;
			}
			return false;
		}
	}
}
