/*
 * Routes named animation events from the clips on this model to the matching game systems. Start
 * caches a DefaultEventReceiver and an AnimationPropsManager found on this object or its parents.
 * Most handlers forward to that receiver and do nothing when none was found. Bones are resolved
 * from the bones array, indexed by CommonBones value, or by searching the child hierarchy for
 * other names. Attachment, sound, camera shake and trail events read their settings from the
 * event's string parameter.
 */
using Seltalia.Shared;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Object=UnityEngine.Object;
#pragma warning disable 219
namespace Seltalia.Client
{
	/// <summary>
	/// Handles basic animation events
	/// </summary>
	public class DefaultEventHandler : MonoBehaviour
	{
		/// <summary>
		/// Cached once in Start and may stay null, so every use checks it first.
		/// </summary>
		private DefaultEventReceiver handler;
		private AnimationPropsManager propsManager;
		/// <summary>
		/// Slot i holds the transform for the CommonBones member whose value is i; it is filled by
		/// _Editor_FindCommonBones and read by FindBone.
		/// </summary>
		[UnityEngine.SerializeField]
		public Transform[] bones;

		/// <summary>
		/// Fetched lazily in TryParseAssetLinkAttachment and looked up again on each call while it
		/// is still null.
		/// </summary>
		private AssetLinkAttachements assetLinkAttachments;

		void Start ()
		{
			handler = GetComponentInParent<DefaultEventReceiver> ();
			propsManager = GetComponentInParent<AnimationPropsManager> ();
		}

		[ContextMenu("Find Bones")]
		public void _Editor_FindCommonBones ()
		{
			// The array gets one slot per enum value, but the loop starts at 1, so slot 0 is never
			// filled.
			CommonBones[] values = Enum<CommonBones>.GetValues();

			bones = new Transform[values.Length];
			
			GameObject[] children = gameObject.GetChildrenRecursive(false).ToArray();

			for(int i=1; i<values.Length; i++)
			{
				CommonBones bone = (CommonBones)i;

				// An exact name match (ignoring case) is tried first; each fallback below runs
				// only while go is still null, so earlier steps take priority.
				GameObject go = children.FirstOrDefault(g => g.name.EqualsIgnoreCase(bone.ToString()));

				if(go == null && bone.ToString().Contains("CustomBone"))
				{
					go = children.FirstOrDefault(g => g.name.ContainsIgnoreCase(bone.ToString()));
				}

				if(go == null && bone == CommonBones.Spine)
				{
					go = children.FirstOrDefault(g => g.name.ContainsIgnoreCase("Spine1"));
				}

				if(go == null && bone == CommonBones.Chest)
				{
					// Chest first tries the exact names "chest" and then "Hips002", before the
					// generic substring search below.
					go = children.FirstOrDefault(g => g.name.EqualsIgnoreCase("chest")) ?? children.FirstOrDefault(g => g.name.EqualsIgnoreCase("Hips002"));
				}

				if (go == null)
				{
					// For these three bones, a substring match on the enum name runs before the
					// bone-specific fallbacks further down, so for Chest it comes before
					// "Ribcage".
					if (bone == CommonBones.Head || bone == CommonBones.Chest || bone == CommonBones.Spine)
					{
						go = children.FirstOrDefault(g => g.name.ContainsIgnoreCase(bone.ToString()));
					}
				}

				if(go == null && bone == CommonBones.LeftWeaponBone)
				{
					// The ?? chain stops at the first pattern in the listed order that matches any
					// child.
					go = children.FirstOrDefault(g => g.name.ContainsIgnoreCase("LeftAttachment"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("LArmPalm"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("LArmLegAnkle"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("FrontLLegAnkle"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("LLegPalm 1"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("LArmAnkle"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("LLegFrontHoof"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("SpiderClawL"));
				}

				if(go == null && bone == CommonBones.RightWeaponBone)
				{
					go = children.FirstOrDefault(g => g.name.ContainsIgnoreCase("RightAttachment"))
						?? children.FirstOrDefault(g=>g.name.EqualsIgnoreCase("b_projectile_spawn"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("RichtWeaponBone"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("RArmPalm"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("RArmLegAnkle"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("FrontRLegAnkle"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("RLegPalm 1"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("RArmAnkle"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("RLegFrontHoof"))
						?? children.FirstOrDefault(g => g.name.ContainsIgnoreCase("SpiderClawR"));
				}

				if(go == null && bone == CommonBones.Head)
				{
					go = children.FirstOrDefault(g => g.name.ContainsIgnoreCase("SpiderChest")) 
                        ?? children.FirstOrDefault(g=>g.name.ContainsIgnoreCase("Neck3"));
				}

				if(go == null && bone == CommonBones.Chest)
				{
					go = children.FirstOrDefault(g => g.name.ContainsIgnoreCase("Ribcage"));
				}

				if(go == null && bone == CommonBones.Spine)
				{
					go = children.FirstOrDefault(g=>g.name.ContainsIgnoreCase("SpiderTail"));
				}
				
				// Bones with no match keep a null slot, and FindBone then returns the fallback
				// bone or null.
				if(go != null)
				{
					bones[i] = go.transform;
				}
			}
		}

		/// <summary>
		/// Returns true when there is no controller or library runtime, so prop events still apply
		/// on models without them.
		/// </summary>
		bool IsPrimaryAnimationState(AnimationState state)
		{
			SeltaliaSageController controller = this.CmpParent<SeltaliaSageController>();
			if(controller==null || controller.LibraryRuntime==null)
				return true;

			return controller.LibraryRuntime.IsPrimaryAnimationState(state);
		}

		void SetProp (AnimationEvent e)
		{
			// Events from non-primary animation states are ignored, as are string parameters that
			// don't parse to AnimationPropsEn.
			if(!IsPrimaryAnimationState(e.animationState))
				return;

			AnimationPropsEn en;
			if(propsManager != null && Enum<AnimationPropsEn>.TryParse(e.stringParameter, out en))
			{
				this.propsManager.SetProps(en);
			}
		}

		void Spawn (AnimationEvent e)
		{
			if(e.objectReferenceParameter == null) { this.Warn("No object specified to spawn"); return; }
			if(!(e.objectReferenceParameter is GameObject)) { this.Warn("object to spawn must be a game object"); }
			// stringParameter names a child to attach to. An empty parameter, or a child that is
			// not found, uses this transform instead.
			Transform parent = !string.IsNullOrEmpty(e.stringParameter) ? this.transform.FindChild(e.stringParameter) : transform;
			if(parent == null) { parent=transform; }

			Globals.EffectPool.Claim(e.objectReferenceParameter as GameObject, EffectPool.Placement.AttachedLS(parent));
		}


		void Attach (string boneName)
		{
			// The bone may be null and is passed to the receiver anyway.
			Transform bone = FindBone(boneName);
			if (handler != null)
			{
				handler.OnAttachToBone(bone);
			}
		}

		void ActivateAttachment(AnimationEvent e)
		{
			string id;
			AssetLinkAttachements link;
			if(TryParseAssetLinkAttachment(e, out id, out link))
			{
				link.Activate(id);
			}
		}

		void DeactivateAttachment(AnimationEvent e)
		{
			string id;
			AssetLinkAttachements link;
			if(TryParseAssetLinkAttachment(e, out id, out link))
			{
				link.Deactivate(id);
			}
		}

		void SpawnOnAttachment(AnimationEvent e)
		{
			string id;
			AssetLinkAttachements link;
			if(TryParseAssetLinkAttachment(e, out id, out link))
			{
				link.SpawnOnce(id,e.objectReferenceParameter as GameObject);
			}
		}


		/// <summary>
		/// Walks a slash-separated path through nested AssetLinkAttachements. For "Sword/Tip":
		/// last=-1 and next=5, so prop is "Sword". Its instance's component becomes link, then next
		/// becomes -1 and id becomes "Tip". A path with no slash returns the parent component and
		/// the whole string as id. A missing intermediate instance returns false without a warning.
		/// </summary>
		bool TryParseAssetLinkAttachment(AnimationEvent e, out string id, out AssetLinkAttachements link)
		{
			if(this.assetLinkAttachments==null)
			{
				this.assetLinkAttachments = GetComponentInParent<AssetLinkAttachements>();
			}

			id = null;
			link = this.assetLinkAttachments;

			if(this.assetLinkAttachments==null)
			{
				this.Warn("Could not find component AssetLinkAttachements in any of my parents");
				return false;
			}

			string path = e.stringParameter;
			if(string.IsNullOrEmpty(path))
			{
				this.Warn("No asset link id given in animation event AssetLinkAttachment of clip {0}.", e.animationState.clip.name);
				return false;
			}

			int last = -1;
			int next = path.IndexOf("/");
			while(next!=-1)
			{
				string prop = path.Substring(last+1, next-last-1);
				GameObject propInstance = link.FindAssetInstance(prop);
				if(propInstance==null)
				{
					return false;
				}

				link = propInstance.GetComponent<AssetLinkAttachements>();
				if(link==null)
				{
					this.Warn("Attachment instance {0} does not have an AssetLinkAttachments but is used in path {1} at position {2} of clip {3}.", 
					          propInstance, e.stringParameter, last+1, e.animationState.clip.name);
					return false;
				}

				last = next;
				next = path.IndexOf("/", next+1);
			}

			id = path.Substring(last+1);
			return true;
		}

		public Transform FindBone (string boneName, CommonBones fallbackBone=CommonBones.None)
		{
			Transform bone = null;
			CommonBones commonBone;
			if(Enum<CommonBones>.TryParse(boneName, out commonBone))
			{
				// Catches bone arrays built when the enum had fewer members; such lookups warn and
				// return null.
				if((byte)commonBone >= bones.Length)
				{
					this.Warn("Konwn common bones out of date, CommonBone.{0} (index {2}) of {1} not found since we only have {3} entries. Update asset link to rebuild common bone list", commonBone, handler, (int)commonBone, bones.Length);
					return null;
				}

				bone = bones[(int)commonBone];
				// An empty slot returns the fallback bone's slot when the fallback is not None and
				// within range, and null otherwise.
				if(bone==null && commonBone!=CommonBones.None)
				{
					if(fallbackBone!=CommonBones.None && fallbackBone>= 0 && (int)fallbackBone < bones.Length)
					{
						return bones[(int)fallbackBone];
					}
					else
					{
						return null;
					}
				}
			}
			else if(!string.IsNullOrEmpty(boneName))
			{
				// A name without a slash is searched for anywhere below this transform; a name
				// with a slash is treated as a relative path. A name that is neither a CommonBones
				// member nor non-empty returns null.
				bone = !boneName.Contains("/") ? transform.FindChildRecursive(boneName) : transform.Find (boneName);
				if (bone == null) 
				{
					this.Warn("Could not find generic bone {0} of {1}", boneName, handler);
					return null;
				}
			}
			return bone;
		}

        void Detach ()
		{
			if (handler != null) 
			{
				handler.OnDetach ();
			}
		}

		void Hide (Object o)
		{
			GameObject go = o as GameObject;
			// The target can be a GameObject, whose Renderer is used, or a Renderer passed
			// directly.
			Renderer r = (go != null) ? go.GetComponent<Renderer> () : o as Renderer;
            if(r == null)
            {
                LoggingBase<Object>.Warn("Could not find renderer target {0} for animation event Hide",o);
                return;
            }
			r.enabled = false;
		}

		void OnEffect ()
		{
			if (handler != null) 
			{
				handler.OnEffect ();
			}
		}

		void CameraShake (AnimationEvent e)
		{
			if (handler == null)
				return;

			string p = e.stringParameter;

			//Default values
			float timeInS = 0.5f;
			float falloff = 0.4f;

			if(!string.IsNullOrEmpty(p))
			{
				//Try parsing with invariant culture
				int firstIndex = p.IndexOf(',');
				// Exactly one comma is required. "1.2, 0.8" gives 1.2 s with falloff 0.8, while
				// "1.2" or "1,2,3" keep the defaults 0.5 and 0.4. A half that fails to parse
				// resets only that value.
				if(firstIndex!=-1 && firstIndex==p.LastIndexOf(','))
				{
					if(!float.TryParse(p.Substring(0, firstIndex).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out timeInS))
					{
						timeInS = 0.5f;
					}

					if(!float.TryParse(p.Substring(firstIndex+1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out falloff))
					{
						falloff = 0.4f;
					}
				}
			}

			handler.OnCameraShake(timeInS, falloff);
		}

		void AttackTrailEnable(AnimationEvent e)
		{
			if(handler!=null)
			{
				AttackTrailGroupEn groupId = AttackTrailGroupEn.All;
				// The receiver is notified whether or not the parse succeeded.
				Enum<AttackTrailGroupEn>.TryParse(e.stringParameter, out groupId);
				handler.OnAttackTrailEnable(groupId);
			}
		}
		
		void AttackTrailDisable(AnimationEvent e)
		{
			if(handler!=null)
			{
				AttackTrailGroupEn groupId = AttackTrailGroupEn.All;
				Enum<AttackTrailGroupEn>.TryParse(e.stringParameter, out groupId);
				handler.OnAttackTrailDisable(groupId);
			}
		}

		void PlaySoundFX (AnimationEvent e)
		{
			// A non-zero floatParameter makes playback depend on RandomUtil.NextChance(100 -
			// floatParameter); zero skips this check.
			if (e.floatParameter != 0f && !RandomUtil.NextChance(100f-e.floatParameter))
				return;	

			var file = e.stringParameter;
			if (string.IsNullOrEmpty (file))
				return;

			//Check for variant stuff
			if(file.Contains('|'))
			{
				string[] segs = file.Split('|');
				file = segs[0];

				// Without a receiver the id is null, so any plain segment aborts playback.
				string variationId = handler != null ? handler.VariationId : null;
				bool idIsEmpty = string.IsNullOrEmpty(variationId);
				bool checkedEq = false;
				for(int i= 1; i<segs.Length; i++)
				{
					if(segs[i].StartsWith("!"))
					{
						if(variationId==segs[i].Substring(1))
						{
							return;
						}
					}
					else
					{
						if(segs[i] == variationId)
						{
							SoundManager.PlaySound(this.gameObject, file, false);
							return;
						}
						else if(idIsEmpty)
						{
							return;
						}
						else
						{
							checkedEq = true;
						}
					}
				}

				if(!checkedEq)
				{
					//Does not start with '!'. Means unequals is ok.
					SoundManager.PlaySound(this.gameObject, file, false);				
				}
			}
			else
			{
				SoundManager.PlaySound(this.gameObject, file, false);
			}
		}

		void FlashBang ()
		{
			CinematicManagerClient.FlashBang ();
		}

		/// <summary>
		/// With a receiver, it is told first and the event then goes to its subtree. Otherwise the
		/// event goes from the nearest ancestor (or self) with an EntityReference, and nothing is
		/// sent if there is none.
		/// </summary>
		void SendEvent (string eventName, SkillEvent argument)
		{
			if (handler != null) 
			{
				handler.OnCustomEvent (argument);
				SendEventToTree(handler.transform, eventName, argument);
			}
			else
			{
				Transform next = transform;
				while(next!=null && next.GetComponent<EntityReference>()==null)
				{
					next = next.parent;
				}

				if(next!=null)
					SendEventToTree(next, eventName, argument);
			}
		}
		
		void SendEventToTree (Transform topTransform, string eventName, SkillEvent argument)
		{
			// The pooled list is returned in finally even if a receiver throws.
			// DontRequireReceiver stops transforms without a matching method from raising errors.
			List<Transform> ts = ListPool<Transform>.Get();
			try
			{
				topTransform.GetComponentsInChildren(ts);
				for (int i=0; i<ts.Count; i++) 
				{
					Transform t = ts[i];
					t.SendMessage(eventName, argument, SendMessageOptions.DontRequireReceiver);
				}

			}
			finally
			{
				ListPool<Transform>.Free(ref ts);
			}
		}

		/// <summary>
		/// The four custom skill events differ only in the SkillEvent argument passed with
		/// "TriggerEvent".
		/// </summary>
		void SkillEvent_Custom1()
		{
			SendEvent("TriggerEvent", SkillEvent.Custom1);
		}

		void SkillEvent_Custom2()
		{
			SendEvent("TriggerEvent", SkillEvent.Custom2);
		}
		
		void SkillEvent_Custom3()
		{
			SendEvent("TriggerEvent", SkillEvent.Custom3);
		}
		
		void SkillEvent_Custom4()
		{
			SendEvent("TriggerEvent", SkillEvent.Custom4);
		}
	}
}
