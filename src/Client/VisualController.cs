/*
 * Sets up a character's visuals and reacts to animation events. In editor builds it configures
 * Animator and legacy Animation on linked asset instances. It sends hit notifications to the
 * animation partner, parents the partner to bones and sets it back on the ground when detached. It
 * also turns attack trail renderers on and off per group, with an automatic shutoff two seconds
 * after the last enable. InitAttackTrails fills the per-group trail lists that the enable and
 * disable calls read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Biped;
using PigeonCoopToolkit.Effects.Trails;
using Seltalia.Shared;
using UnityEditor;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

namespace Seltalia.Client
{
	public class VisualController : DefaultEventReceiver, IAssetLinkCallbacks
	{
		public AnimationAssignment animationAssignment;
		[HideInInspector, SynchFrom(17279, false)] public string animationAssignmentVariationId;
        /// <summary>
        /// One list per AttackTrailGroupEn value, indexed by the enum's int value; a trail in a
        /// specific group is also listed under All.
        /// </summary>
        private List<TrailRenderer_Base>[] attackTrails = NewAttackTrails();
		[SynchFrom(64656, false)] 
		private GameObject animationPartner;
		/// <summary>
		/// Remembered so that detaching only acts while the partner is still a child of the bone
		/// this controller attached it to.
		/// </summary>
		private Transform boneWeAttachedAnimationPartnerTo;
		private Coroutine attackTrailStopCoroutine;

		public event Action<GameObject> OnGotHit;

		void IAssetLinkCallbacks.OnAssetLinkCreated(AssetLink owner, GameObject instance)
		{
			InitVisual(instance);
		}

		public override string VariationId { get { return animationAssignmentVariationId; } }

		private static List<TrailRenderer_Base>[] NewAttackTrails()
		{
			var trails = new List<TrailRenderer_Base>[Enum<AttackTrailGroupEn>.GetValues().Length];
			for (int i = 0; i < trails.Length; ++i)
				trails[i] = new List<TrailRenderer_Base>();

			return trails;
		}

		protected override void EvilStart()
		{
			base.EvilStart();

			var characterPhysics = GetComponent<CharacterPhysics>();
			if (characterPhysics != null)
			{
				characterPhysics.walkableSurfaces = 132608;
				characterPhysics.animationInterface = GetComponent<SageController>() as IAnimationInterface;
			}

			InitAttackTrails(gameObject);
		}
		
		/// <summary>
		/// Because of Conditional, the call in OnAssetLinkCreated is compiled only when
		/// UNITY_EDITOR is defined, so none of this setup runs elsewhere.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		private void InitVisual(GameObject instance)
		{
			var animator = instance.GetComponentInChildren<Animator>();
			if (animator != null)
			{
				if (animationAssignment != null)
					animator.runtimeAnimatorController = animationAssignment.buildController;
				else
					animator.runtimeAnimatorController = null;

				animator.applyRootMotion = false;
				animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
			}

			var animation = instance.GetComponentInChildren<global::UnityEngine.Animation>();
			if (animation != null)
			{
				animation.playAutomatically = false;

				var sage = GetComponent<SeltaliaSageController>();
				if (sage != null)
				{
					// Build animation states, but only in editor
					if (!Application.isPlaying)
						sage.CreateAnimationStates(animation);

					sage.animationTarget = animation;
					sage.retarget = animationAssignment;
				}
			}

			var characterPhysics = GetComponent<CharacterPhysics>();
			if (characterPhysics != null)
			{
				EditorInterface.FindBodyParts(characterPhysics);
			}

			instance.GetOrAddComponent<AnimationEventEater>();
		}

		private void animation_event()
		{
		}
		
		/// <summary>
		/// Raises the partner's OnGotHit with this GameObject. Nothing happens without a partner, a
		/// VisualController on it, or subscribers.
		/// </summary>
		public void OnHit()
		{
			if (animationPartner != null)
			{
				VisualController visualController = animationPartner.GetComponent<VisualController>();
				if (visualController != null && visualController.OnGotHit != null)
				{
					visualController.OnGotHit(gameObject);
				}
			}
		}

		/// <summary>
		/// OnHit fires only when no running skill is a standard attack action; with no
		/// SkillMasterClient it always fires.
		/// </summary>
		public override void OnEffect()
		{
			var skillMaster = GetComponent<SkillMasterClient>();
			var noAttackTrail = true;
			if (skillMaster != null)
			{
				foreach (var skill in skillMaster.Skills)
				{
					if (skill != null && skill.IsRunning)
					{
						if (skill.IsStandardAttackAction)
						{
							noAttackTrail = false;
						}
					}
				}
			}

			if (noAttackTrail)
			{
				OnHit();
			}
		}

		public override void OnAttachToBone(Transform bone)
		{
			if (animationPartner == null)
				return;

			animationPartner.transform.parent = bone.transform;
			boneWeAttachedAnimationPartnerTo = bone;
			// Started by name so that DetachObject can stop it by the same name; it eases the
			// partner to local zero over 0.2 s.
			StartCoroutine("SlerpToLocalZero");
		}

		private System.Collections.IEnumerator SlerpToLocalZero()
		{
			return animationPartner.transform.LocalMoveTo(Vector3.zero, Quaternion.identity, 0.2f);
		}

		public override void OnDetach()
		{
			DetachObject(animationPartner);
		}
		
		private void DetachObject(GameObject animationPartner)
		{
			// Leaves the partner alone if something else has reparented it since OnAttachToBone.
			if (animationPartner == null ||
				boneWeAttachedAnimationPartnerTo == null ||
				animationPartner.transform.parent != boneWeAttachedAnimationPartnerTo)
			{
				return;
			}

			Transform tr = animationPartner.transform;
			tr.parent = null;

			StopCoroutine("SlerpToLocalZero");

			var collectible = animationPartner.GetComponent<CollectibleClient>();
			if (collectible != null)
			{
                // After unparenting, local coordinates are world coordinates, so both branches
                // move the object to the ground point below it and face it along its current
                // heading.
                collectible.Slerp(Picking.GetGroundPosition(tr.position), tr.forward.ToPos().ToHeading().ToQuaternion());
			}
			else
			{
				StartCoroutine(tr.LocalMoveTo(Picking.GetGroundPosition(tr.position), tr.forward.ToPos().ToHeading().ToQuaternion(), 0.2f));
			}
			

			boneWeAttachedAnimationPartnerTo = null;
		}

		[SynchFrom(64656, false)]
		private void OnAnimationPartnerChanged(GameObject old, GameObject current)
		{
			// The old partner is detached only if it still hangs on our bone. The bone reference
			// is cleared either way, so the new partner starts unattached.
			if (old != null && old != current && old.transform.parent == boneWeAttachedAnimationPartnerTo)
			{
				DetachObject(old);
			}
			boneWeAttachedAnimationPartnerTo = null;
		}

		public override void OnAttackTrailEnable(AttackTrailGroupEn side)
		{
			// Always enable Regular trails
			List<TrailRenderer_Base> trailList = attackTrails[(int)side];
			for (int i = 0; i < trailList.Count; ++i)
				if (trailList[i])
					trailList[i].Emit = true;

            // Each enable restarts the two-second timer, so trails stay on until two seconds after
            // the last enable unless they are disabled earlier.
            if (trailList.Count > 0)
            {
                if(attackTrailStopCoroutine!=null)
                    StopCoroutine(attackTrailStopCoroutine);

                
                attackTrailStopCoroutine = StartCoroutine(AutoDisableAttackTrails());
            }
		}

		public override void OnAttackTrailDisable(AttackTrailGroupEn side)
		{
			List<TrailRenderer_Base> trailList = attackTrails[(int)side];
			for (int i = 0; i < trailList.Count; ++i)
				if (trailList[i])
					trailList[i].Emit = false;
		}

		private System.Collections.IEnumerator AutoDisableAttackTrails()
		{
			yield return new WaitForSeconds(2);
			// Turns off every group, not only the side that was enabled.
			OnAttackTrailDisable(AttackTrailGroupEn.All);
            attackTrailStopCoroutine = null;
		}

		/// <summary>
		/// Called from EvilStart with this GameObject. It first turns all trails off, then drops
		/// destroyed entries through Unity's bool conversion, then adds trails tagged
		/// "AttackTrails" from toScan and its children.
		/// </summary>
		public void InitAttackTrails(GameObject toScan)
		{
			// Make sure all Trails are off
			OnAttackTrailDisable(AttackTrailGroupEn.All);

			// Delete old Objects
			for (int g = 0; g < attackTrails.Length; g++)
			{
				List<TrailRenderer_Base> trails = attackTrails[g];
				for (int i = trails.Count - 1; i >= 0; i--)
				{
					if (!trails[i])
						trails.RemoveAt(i);
				}
			}

			if (toScan != null)
			{
				TrailRenderer_Base[] tmp = toScan.GetComponentsInChildren<TrailRenderer_Base>();

				for (int i = 0; i < tmp.Length; ++i)
				{
					// Check if this is really a Trail
					if (tmp[i].tag == "AttackTrails")

					{
						// Get we can handle this?
						AttackTrailGroupEn group = AttackTrailGroupEn.All;
						// A trail without an AttackTrailGroup component is filed under All only.
						AttackTrailGroup tagComp = tmp[i].GetComponent<AttackTrailGroup>();
						if (tagComp)
						{
							group = tagComp.Group;
						}

						// For speedup we will sort them now
						attackTrails[(int)group].Add(tmp[i]);
						if (group != AttackTrailGroupEn.All)
						{
							// Must always be added to "ALL"
							attackTrails[(int)AttackTrailGroupEn.All].Add(tmp[i]);
						}
					}
				}
			}
		}

		public override void OnCameraShake(float force, float duration)
		{
			// Shakes only when this character's position is visible to the main camera.
			if (GodsCamera.mainCamera.IsPointVisible(transform.position))
			{
				GodsCamera.StartCameraShake(force, duration);
			}
		}

		public override void OnCustomEvent(SkillEvent ev)
		{
			if (animationPartner == null)
				return;

			// The list is borrowed from ListPool and is returned in finally even if a receiver's
			// TriggerEvent throws.
			var pieces = ListPool<EffectStageReceiver>.Get();
			try
			{
				animationPartner.GetComponentsInChildren(pieces);
				for (int i = 0; i < pieces.Count; i++)
				{
					var piece = pieces[i];
					piece.TriggerEvent(ev);
				}
			}
			finally
			{
				ListPool<EffectStageReceiver>.Free(ref pieces);
			}
		}
	}
}
