/*
 * Extends SageController with a choice among alternative animation assignments, and builds a
 * legacy Animation component's clip list from the clips the Sage library references. When
 * alternatives exist, Awake sets manualAwake so that DoAwake is deferred to Start or to a
 * subclass. This leaves time for choosenAnimationAssignment to arrive, after which DoAwake swaps
 * the retarget and the asset-link replacements by name. When an asset-link instance is created,
 * the Animation component is located and CreateAnimationStates fills it with the library's clips,
 * sorted by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SageInternal;

using UnityEditor;

namespace Seltalia.Client
{
	public class SeltaliaSageController : SageController, IAssetLinkCallbacks
	{

		[SerializeField]
		public AnimationAssignment[] alternativeRetargets;

		protected string choosenAnimationAssignment;


		public void Awake()
		{
			if(alternativeRetargets != null && alternativeRetargets.Length > 0)
			{
				manualAwake = true;
			}
			base.Awake();
		}
		public void Start()
		{
			if(manualAwake)
			{
				DoAwake();
			}
		}

		public override void DoAwake()
		{

			if(alternativeRetargets != null && !string.IsNullOrEmpty(choosenAnimationAssignment))
			{
				// A retarget that already matches skips the search, and an unknown name leaves the
				// current retarget in place.
				if(retarget == null || retarget.name != choosenAnimationAssignment)
				{
					for(int i = 0; i < alternativeRetargets.Length; i++)
					{
						if(alternativeRetargets[i].name == choosenAnimationAssignment)
						{
							retarget = alternativeRetargets[i];
							AssetLinkAttachements attach = GetComponent<AssetLinkAttachements>();
							if(attach != null)
							{
								// Replacements are applied only when the chosen assignment has
								// some.
								if(alternativeRetargets[i].assetLinkReplacements != null && alternativeRetargets[i].assetLinkReplacements.Length > 0)
								{
									attach.SetReplacements(alternativeRetargets[i].assetLinkReplacements);
								}
							}
							break;
						}
					}
				}
			}
			base.DoAwake();
		}

		/// <summary>
		/// The instance name serves as a hint when searching for the Animation component.
		/// </summary>
		public virtual void OnAssetLinkCreated(AssetLink owner, GameObject instance)
		{
			if(animationTarget == null)
			{
				animationTarget = FindAnimation(instance.name);
			}
			if(animationTarget != null)
			{
				CreateAnimationStates(animationTarget);
			}
		}
		
		/// <summary>
		/// Searches in order: this object, its direct children, a descendant with the hinted name,
		/// then any descendant. Returns null if none is found.
		/// </summary>
		Animation FindAnimation(string hint)
		{
			Animation anim = GetComponent<Animation>();
			if(anim != null)
			{
				return anim;
			}
			
			for(int i = 0; i < transform.childCount; i++)
			{
				anim = transform.GetChild(i).GetComponent<Animation>();
				if(anim != null)
				{
					return anim;
				}
			}
			
			// got no anim yet? search for the hinted object!
			if(!string.IsNullOrEmpty(hint))
			{				
				foreach(Animation candidate in transform.GetComponentsInChildren<Animation>())
				{
					if(candidate.name == hint)
					{
						return candidate;
					}
				}
			}	

			return transform.GetComponentInChildren<Animation>();
		}
				
		/// <summary>
		/// With an AnimationAssignment retarget, collects each distinct clip from every slot's
		/// variations. Otherwise it collects every clip stored in the same asset files as the
		/// skinned meshes' shared meshes, using the editor AssetDatabase.
		/// </summary>
		List<AnimationClip> GetAllClipsForObject(Animation animation)
		{
			List<AnimationClip> results = new List<AnimationClip>();
			AnimationAssignment animAssign;
			if((animAssign = retarget as AnimationAssignment) != null)
			{
				// loop over all of the slots
				for(int i = 0; i < animAssign.assignments.Length; i++)
				{
					AnimationAssignment.Assignment slot = animAssign.assignments[i];
					for(int j = 0; j < animAssign.assignments[i].variations.Length; j++)
					{
						SageInternal.SingleClip clip1 = slot.variations[j];
						if(clip1.clip != null && !results.Contains(clip1.clip))
						{
							results.Add(clip1.clip);
						}
					}
				}
			}
			else
			{
				SkinnedMeshRenderer[] renderers =  animation.GetComponentsInChildren<SkinnedMeshRenderer>(true);
				foreach(SkinnedMeshRenderer render in renderers)
				{
					string assetPath = AssetDatabase.GetAssetPath(render.sharedMesh);
					Object[] objects = AssetDatabase.LoadAllAssetsAtPath(assetPath);
					foreach(Object target in objects)
					{
						AnimationClip clip = target as AnimationClip;
						if(clip != null && !results.Contains(clip))
						{
							results.Add(clip);
						}
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Builds a fresh library with the current retarget and keeps, for each animation name it
		/// uses, the first loaded clip with that name. Names with no clip are dropped.
		/// </summary>
		public void CreateAnimationStates(Animation animation)
		{
			animation.clip = null;

			var allClips = this.GetAllClipsForObject(animation);
			AnimationUtility.SetAnimationClips(animation, allClips.ToArray());

		
			var orgAnims = allClips;
			allClips = new List<AnimationClip>();

			SageController parent = GetComponent<SageController>();
			SageBaseLibrary lib = SageFactory.CreateLibrary(parent.libraryAsset.name, parent.libraryAsset.Config, retarget, false);
			
			foreach(string animName in GetAnimationsUsedInLibrary(lib))
			{
				var res = orgAnims.Where(c => c.name == animName);
				AnimationClip clip = res.FirstOrDefault();
				if(clip != null)
				{
					allClips.Add(clip);
				}
			}							
							
			// sort the animation clips by name
			allClips.Sort((one,two) => { return one.name.CompareTo(two.name); });
			AnimationUtility.SetAnimationClips(animation, allClips.ToArray());
		}

		/// <summary>
		/// Walks state graphs and blend graphs alike, yielding names from anim-list slots and from
		/// clip slots with a non-empty name. The same name may be yielded more than once.
		/// </summary>
		private IEnumerable<string> GetAnimationsUsedInLibrary(SageBaseLibrary lib)
		{
			foreach (SageBaseGraph stateGraph in lib.StateGraphs.Cast<SageBaseGraph>().Concat(lib.BlendGraphs.Cast<SageBaseGraph>()))
			{
				foreach(SageBaseNode node in stateGraph.Nodes)
				{
					foreach(SageBaseNodeSlot slot in node.Slots)
					{
						SageAnimListStateCollectionNodeSlot animList = slot as SageAnimListStateCollectionNodeSlot;
						if(animList != null)
						{
							foreach(SageAnimListStateCollectionNodeSlot.SageAnimListEntry anim in animList.AnimList)
								yield return anim.m_szAnimName;
						}
						
						SageAnimationClipNodeSlot animSlot = slot as SageAnimationClipNodeSlot;
						if(animSlot != null && !string.IsNullOrEmpty(animSlot.Name))
						{
							yield return animSlot.Name;
						}
					}
				}
			}
		}
	}
}
