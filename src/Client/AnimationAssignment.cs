/*
 * Stores, for each animation asset, which clips stand in for each clip id of an animator
 * controller, and answers retargeting queries from that table. Clip ids come from GetClipId, which
 * takes the text after the first "@" and lowercases it, and lookups scan the assignments array for
 * an exact id match. GetVariations falls back from weapon-drawn ids to plain ones and, for
 * repeating use, to idle. Motion deltas recorded per clip name feed GetConfigVar's walk and run
 * speeds unless fixed speeds override them. In the editor, UpdateFromController reconciles the
 * assignments with the clips of the described controller and fills gaps with character clips found
 * in the asset database. GenerateServerAnimationData exports the table together with each clip's
 * length and events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Biped;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class AnimationAssignment : SageInternal.SageRetargetInfo
	{
		/// <summary>
		/// One clip id with its variations, each carrying a clip, speed and weight. An editorAlias
		/// of exactly "-" hides the entry and marks it in the display string, so clipId "walk"
		/// shows as "walk (hidden)"; a null or empty alias shows the clip id.
		/// </summary>
		[Serializable]
		public class Assignment
		{
			public string clipId;
			public string editorAlias;
			public SageInternal.SingleClip[] variations;

			public string EditorDisplayString
			{
				get
				{
					if(editorAlias == "-")
					{
						return clipId + " (hidden)";
					}

					return !string.IsNullOrEmpty(editorAlias) ? editorAlias : clipId;
				}
			}

			public bool Hidden
			{
				get { return editorAlias == "-"; }
			}
		}

		/// <summary>
		/// Motion delta recorded per full clip name, not per clip id; GetMotionDelta ignores values
		/// below 0.1.
		/// </summary>
		[Serializable]
		public struct ClipData
		{
			public string clipName;
			public float motionDelta;
		}

		/// <summary>
		/// Maps a node guid to the external state machine that GetLinkedStateMachine returns; guids
		/// are compared exactly and the first entry wins.
		/// </summary>
		[Serializable]
		public struct StateMachineReplacement
		{
			public string nodeGuid;
			public SageInternal.ExternalStateMachine replacement;
		}
		
		/// <summary>
		/// The static SetMotionDelta and GetForController scan only assets whose path starts with
		/// this prefix.
		/// </summary>
		public const string ANIMATION_ASSIGNMENT_PATH = "Assets/Animation/Assignments/";
		
		/// <summary>
		/// Its controller is what UpdateFromController fills assignments from and what
		/// GetForController matches against; when it is null, both skip this asset.
		/// </summary>
		public AnimationControllerDescription description;
		public SageLibraryAsset sageController;
		
		/// <summary>
		/// Each clipId must be lowercase to be found, because Lookup lowercases the query and then
		/// compares exactly; ids written by UpdateFromController come from GetClipId and are
		/// already lowercase.
		/// </summary>
		public Assignment[] assignments;
		public ClipData[] clipData;
		[SerializeField]
		public StateMachineReplacement[] stateMachineReplacement;

		[SerializeField]
		public AssetLinkAttachements.Attachment[] assetLinkReplacements;
		
		public RuntimeAnimatorController buildController;
		
		[Description("Walk speed multiplier to fix animation based errors. USED ONLY FOR TESTING OR QUICK FIXES.")]
		public float walkSpeedMultiplier = 1f;
		
		/// <summary>
		/// This and fixedRunSpeed are used only when above zero and only for the exact ids "walk"
		/// and "run". They then bypass clipData, so weapon-drawn speeds still come from motion
		/// deltas.
		/// </summary>
		[Description("Fixed walk speed for units not having motion delta for whatever reasons (eg flying)")]
		public float fixedWalkSpeed;
		
		[Description("Fixed run speed for units not having motion delta for whatever reasons (eg flying)")]
		public float fixedRunSpeed;
		
		/// <summary>
		/// Zero means no seed has been generated yet; RetargetSeed fills it on first read.
		/// </summary>
		[SerializeField]
		private int retargetSeed;
		
		/// <summary>
		/// Shared zero-length result returned when no assignment matches.
		/// </summary>
		private static SageInternal.SingleClip[] emptyClips = new SageInternal.SingleClip[0];
		
		/// <summary>
		/// Lazily creates a seed from RandomUtil.Next, stores it in the serialized field and calls
		/// SetEvilDirty. A generated value of zero would be replaced again on the next read.
		/// </summary>
		public override int RetargetSeed
		{
			get
			{
				if(retargetSeed == 0)
				{
					retargetSeed = RandomUtil.Next();
					this.SetEvilDirty();
				}
				
				return retargetSeed;
			}
		}
			
		/// <summary>
		/// Reading the property here creates the seed as soon as the asset is enabled, including in
		/// edit mode.
		/// </summary>
		void OnEnable()
		{
			var x = RetargetSeed;
		}
		
		/// <summary>
		/// True only when the clip's assignment has two or more variations; null or unknown clips
		/// yield an empty array and false.
		/// </summary>
		public bool HasVariations(AnimationClip temp)
		{
			return GetVariations(temp).Length > 1;
		}
        
		/// <summary>
		/// Maps the four speed config names to the motion deltas of their clip ids; any other name
		/// returns defaultValue. For example, "config_att_run_speed" asks for "run_weapon_drawn",
		/// which ignores fixedRunSpeed and, when that id has no clips, goes through GetVariations'
		/// weapon-drawn fallback.
		/// </summary>
		public override float GetConfigVar(string name, float defaultValue)
		{
		    switch (name)
		    {
		        case "config_walk_speed":            return this.GetMotionDelta("walk", defaultValue);
		        case "config_run_speed":             return this.GetMotionDelta("run", defaultValue);
		        case "config_att_walk_speed":        return this.GetMotionDelta("walk_weapon_drawn", defaultValue);
		        case "config_att_run_speed":         return this.GetMotionDelta("run_weapon_drawn", defaultValue);
		    }
		
		    return defaultValue;
		}
		
		/// <summary>
		/// A null replacement array is treated as empty; on a miss the out value is default and the
		/// method returns false.
		/// </summary>
		public override bool GetLinkedStateMachine(string guid, out SageInternal.ExternalStateMachine link)
		{
			for(
				int i = 0, len = stateMachineReplacement != null? stateMachineReplacement.Length : 0; 
				i < len; 
				i++
			)
			{
				if(stateMachineReplacement[i].nodeGuid == guid)
				{
					link = stateMachineReplacement[i].replacement;
					return true;
				}
			}
			
			link = default(SageInternal.ExternalStateMachine);
			return false;
		}
		
		/// <summary>
		/// Updates the first entry with this exact clip name, or appends a new one; Array.Resize on
		/// a null array creates a one-element array. For example, three entries with no match grow
		/// to four, with the new values at index 3. SetEvilDirty is called in both paths.
		/// </summary>
		public void SetMotionDelta(string clipName, float motionDelta)
		{
			if(clipData != null)
			{
				for(int i = 0; i < clipData.Length; i++)
				{
					if(clipData[i].clipName != clipName)
					{
						continue;
					}
					
					clipData[i].motionDelta = motionDelta;
					this.SetEvilDirty();
					return;
				}
			}

			Array.Resize(ref clipData, clipData == null ? 1 : clipData.Length + 1);
			
			clipData[clipData.Length - 1].clipName = clipName;
			clipData[clipData.Length - 1].motionDelta = motionDelta;
			
			this.SetEvilDirty();
		}
		
		/// <summary>
		/// Resolves a speed in order: a positive fixed speed for "walk" or "run", then the delta
		/// stored under the name of the first variation's clip. A missing assignment, null
		/// clipData, no matching entry, or a delta under 0.1 all give defaultValue; a stored 0.05
		/// returns defaultValue, while 0.8 returns 0.8.
		/// </summary>
		private float GetMotionDelta(string clipId, float defaultValue)
		{
			if(clipId == "walk" && fixedWalkSpeed > 0)
			{
				return fixedWalkSpeed;
			}
			if(clipId == "run" && fixedRunSpeed > 0)
			{
				return fixedRunSpeed;
			}

			// isUsedRepeating is false here, so this lookup never falls back to idle.
			var clip = GetVariations(clipId).FirstOrDefault();
			
			if( clip == null 
			 || clipData == null)
			{
				return defaultValue;
			}

			for(int i = 0; i < clipData.Length; i++)
			{
				if(clipData[i].clipName == clip.clip.name)
				{
					if(clipData[i].motionDelta < 0.1f)
					{
						return defaultValue;	
					}
					
					return clipData[i].motionDelta;
				}
			}
			
			return defaultValue;
		}

		public SageInternal.SingleClip[] GetVariations(string clipName)
		{
			return GetVariations(clipName, false);
		}
		
		/// <summary>
		/// True when at least one variation has a clip; a lone empty slot, such as the one Fill
		/// creates for a new id, does not count.
		/// </summary>
		bool HasClips(Assignment assignment)
		{
			if (assignment == null || assignment.variations == null || assignment.variations.Length == 0)
			{
				return false;
			}

			foreach (var variation in assignment.variations)
			{
				if (variation.clip != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the stored variations of the id derived from clipName if any of them has a clip.
		/// Otherwise, a raw name ending in "_weapon_drawn" (checked case-sensitively) retries with
		/// Utils.StripEnd applied for that suffix. Repeating use of any name other than "idle"
		/// falls back to idle with isUsedRepeating false, which limits the recursion to one idle
		/// step. The returned array is the stored instance.
		/// </summary>
		public override SageInternal.SingleClip[] GetVariations(string clipName, bool isUsedRepeating)
		{
			Assignment assign;
			if (Lookup(GetClipId(clipName), out assign) && HasClips(assign))
			{
				return assign.variations;
			}
			if (clipName.EndsWith("_weapon_drawn"))
			{
				return GetVariations(Utils.StripEnd(clipName, "_weapon_drawn"), isUsedRepeating);
			}
			if (isUsedRepeating && clipName != "idle")
			{
				return GetVariations("idle", false);
			}
			return emptyClips;
		}
		
		/// <summary>
		/// Unlike the string overload, this returns an assignment's variations even when none has a
		/// clip, and a fresh empty array when they are null; a null clip maps to the empty id.
		/// </summary>
		public SageInternal.SingleClip[] GetVariations(AnimationClip temp)
		{
			Assignment assign;
			if (Lookup(GetClipId(temp), out assign))
			{
				return assign.variations ?? new SageInternal.SingleClip[0];
			}

			return emptyClips;
		}
		
		public bool Lookup(AnimationClip temp, out AnimationClip clip, out float speed)
		{
			return Lookup(GetClipId(temp), out clip, out speed);
		}
		
		/// <summary>
		/// Reports only the first variation's clip and speed; on failure clip is null and speed is
		/// 1.
		/// </summary>
		public bool Lookup(string clipId, out AnimationClip clip, out float speed)
		{
			Assignment assign;
			if (Lookup(clipId, out assign) && assign.variations != null && assign.variations.Length > 0)
			{
				clip = assign.variations[0].clip;
				speed = assign.variations[0].speed;
				return true;
			}
			clip = null;
			speed = 1f;
			return false;
		}
		
		/// <summary>
		/// Linear scan in array order where the first exact match wins, so a duplicate id later in
		/// the array is never returned.
		/// </summary>
		private bool Lookup(string clipId, out Assignment assignment)
		{
			clipId = clipId.ToLower();
			for(int i =0; i < assignments.Length; i++)
			{
			    if (assignments[i].clipId == clipId)
		        {
					assignment = assignments[i];
			        return true;
				}
			}

			assignment = null;
			return false;
		}
		
		public static string GetClipId(AnimationClip clip)
		{	
			if (clip == null)
			{
				return string.Empty;
			}
			return GetClipId(clip.name);
		}

		/// <summary>
		/// Keeps the text after the first "@" and lowercases it. "Orc@Att_01" becomes "att_01",
		/// "a@b@c" becomes "b@c", and a name without "@" is only lowercased.
		/// </summary>
		public static string GetClipId(string clipName)
		{
			var clipId = clipName;

			var at = clipId.IndexOf("@");
			if(at >= 0)
			{
				clipId = clipId.Substring(at + 1);
			}
			
			return clipId.ToLower();
		}

		/// <summary>
		/// Editor only. For every AnimationAssignment under ANIMATION_ASSIGNMENT_PATH that uses
		/// this clip, matched by clip name, in any variation, it records avgVelocity under that
		/// name. The inner break leaves the variation loop and clipFound then stops the assignment
		/// loop, so each asset is updated at most once.
		/// </summary>
		public static void SetMotionDelta(AnimationClip clip, float avgVelocity)
		{
			foreach (var path in AssetDatabase.GetAllAssetPaths())
			{
				if (path.StartsWith(ANIMATION_ASSIGNMENT_PATH))
				{
					var assetType = (AnimationAssignment)AssetDatabase.LoadAssetAtPath(path, typeof(AnimationAssignment));
					if (assetType == null) continue;

					var clipFound = false;
					foreach (Assignment assignment in assetType.assignments)
					{
						foreach (var clipVar in assignment.variations)
						{
							if (clipVar.clip == null) continue;
							if (clipVar.clip.name == clip.name)
							{
								clipFound = true;
								break;
							}
						}
						if (clipFound) break;
					}

					if (clipFound)
						assetType.SetMotionDelta(clip.name, avgVelocity);

				}
			}
		}

		/// <summary>
		/// Lazy: assets load as the caller iterates. Each matching asset is reconciled by
		/// UpdateFromController, which may rewrite its assignments, just before it is yielded.
		/// </summary>
		public static IEnumerable<AnimationAssignment> GetForController(RuntimeAnimatorController controller)
		{
			foreach (var path in AssetDatabase.GetAllAssetPaths())
			{
				if (!path.StartsWith(ANIMATION_ASSIGNMENT_PATH))
				{
					continue;
				}
				var assignment = (AnimationAssignment)AssetDatabase.LoadAssetAtPath(path, typeof(AnimationAssignment));
				if (assignment == null || assignment.description == null || assignment.description.controller != controller)
				{
					continue;
				}
				assignment.UpdateFromController();
				yield return assignment;
			}
		}

		/// <summary>
		/// The asset's own name becomes the character name used to find default clips; the asset is
		/// marked dirty only when Fill reports a change.
		/// </summary>
		public void UpdateFromController()
		{
			if(description == null)
			{
				return;
			}
			
			var updater = new ControllerAnimationFiller(name);
			if (updater.Fill(description.controller, ref assignments))
			{
				EditorUtility.SetDirty(this);
			}
		}

		/// <summary>
		/// Helper that caches the controller's clips by clip id during Fill and searches the asset
		/// database for default clips.
		/// </summary>
		class ControllerAnimationFiller
		{
			string characterName;
			
			Dictionary<string, AnimationClip> clipIds = new Dictionary<string, AnimationClip>();

			public ControllerAnimationFiller(string characterName)
			{
				this.characterName = characterName;
			}
			
			/// <summary>
			/// Reconciles assignments with the controller's clips. Later controller clips with the
			/// same id overwrite earlier ones, while among duplicate assignment ids the first is
			/// kept. Ids absent from the controller are dropped and missing ids get a one-slot
			/// entry. Every entry is then normalized: slot 0 must exist, gets a default clip when
			/// empty, and gets speed 1 when its speed is 0. For a null controller it returns false
			/// and leaves the array untouched.
			/// </summary>
			public bool Fill(RuntimeAnimatorController controller, ref Assignment[] assignments)
			{
				if (controller == null)
				{
					return false;
				}

				var changed = false;
				
				foreach (var controllerClip in controller.animationClips)
				{
					if (controllerClip != null)
					{
						clipIds[GetClipId(controllerClip)] = controllerClip;
					}
				}

				// Sorted by clipId with the default string comparer, so a rebuilt array comes out
				// in that order rather than the original one.
				var currentAssigments = new SortedDictionary<string, Assignment>();
				var i = 0;
				for (; i < assignments.Length; i++)
				{
					if (!currentAssigments.ContainsKey(assignments[i].clipId)) // first wins, duplicates are ruining editor display and data
					{
						currentAssigments.Add(assignments[i].clipId, assignments[i]);
					}
				}
				
				var removedClipIds = new List<string>();
				var missingClipIds = new List<string>();

				foreach (var pair in currentAssigments)
				{
					var currentClipId = pair.Key; 
					var assignment = pair.Value;

					if (!clipIds.ContainsKey(currentClipId))
					{
						removedClipIds.Add(currentClipId);
						continue;
					}
				}

				foreach (var clipId in clipIds.Keys)
				{
					if (!currentAssigments.ContainsKey(clipId))
					{
						missingClipIds.Add(clipId);
					}
				}

				foreach (var id in removedClipIds)
				{
					currentAssigments.Remove(id);
					changed = true;
				}

				foreach (var id in missingClipIds)
				{
					currentAssigments.Add(id, new Assignment { clipId = id, variations = new SageInternal.SingleClip[1] });
					changed = true;
				}

				// These Assignment objects are the same instances as in the incoming array, so the
				// edits below take effect in place even before the array is rebuilt.
				foreach (var pair in currentAssigments)
				{
					var id = pair.Key;
					var assignment = pair.Value;

					if (assignment.variations == null || assignment.variations.Length == 0)
					{
						assignment.variations = new SageInternal.SingleClip[1];
						changed = true;
					}

					if (assignment.variations[0] == null)
					{
						assignment.variations[0] = new SageInternal.SingleClip();
						changed = true;
					}
					
					if (assignment.variations[0].clip == null)
					{
						assignment.variations[0].clip = GetDefaultWithFallbacks(assignment.clipId);
						changed = true;
					}

					if(assignment.variations[0].speed == 0)
					{
						assignment.variations[0].speed = 1f;
						changed = true;
					}
				}
				
				if (changed)
				{
					assignments = currentAssigments.Values.ToArray();
				}

				return changed;
			}
			
			/// <summary>
			/// Tries the exact id first, then each rule whose prefix or name matches, returning the
			/// first clip found. For example, "att_02" tries "att_02", then "att" (prefix "att_0"),
			/// then "02" (prefix "att_"); "idle_01" tries "idle"; "flee" and "run_weapon_drawn" try
			/// run, then walk. Returns null when nothing is found.
			/// </summary>
			private AnimationClip GetDefaultWithFallbacks(string clipId)
			{
				AnimationClip clip;
				if (TryGetCharacterAnimation(clipId, out clip))
				{
					return clip;
				}
			
				if (clipId.StartsWith("att_0"))
				{
					if (TryGetCharacterAnimation("att", out clip))
					{
						return clip;
					}
				}
			
				if (clipId.StartsWith("att_"))
				{
					if (TryGetCharacterAnimation(clipId.Substring("att_".Length), out clip))
					{
						return clip;
					}
				}
			
				if (clipId.StartsWith("idle_0"))
				{
					if (TryGetCharacterAnimation("idle", out clip))
					{
						return clip;
					}
				}
			
				if (clipId == "work")
				{
					if (TryGetCharacterAnimation("att", out clip))
					{
						return clip;
					}
				}
			
				if (clipId == "flee")
				{
					if (TryGetCharacterAnimation("run", out clip) ||
						TryGetCharacterAnimation("walk", out clip))
					{
						return clip;
					}
				}
			
				if (clipId == "walk_weapon_drawn")
				{
					if (TryGetCharacterAnimation("walk", out clip))
					{
						return clip;
					}
				}
			
				if (clipId == "run_weapon_drawn")
				{
					if (TryGetCharacterAnimation("run", out clip) ||
						TryGetCharacterAnimation("walk", out clip))
					{
						return clip;
					}
				}
			
				if (clipId == "idle_weapon_drawn")
				{
					if (TryGetCharacterAnimation("idle", out clip))
					{
						return clip;
					}
				}

				if (clipId == "run")
				{
		 			if(TryGetCharacterAnimation("walk", out clip))
					{
						return clip;
					}
				}
				
				if (clipId == "resurrect")
				{
		 			if(TryGetCharacterAnimation("davinci", out clip))
					{
						return clip;
					}
				}
				
				return null;
			}
			
			private bool TryGetCharacterAnimation(string clipId, out AnimationClip clip)
			{
				clip = GetCharacterAnimation(clipId);
				return clip != null;
			}
		
			/// <summary>
			/// Looks for a clip named "&lt;character&gt;@&lt;clipId&gt;", trying the asset's name
			/// first and, for "bratling", "worker" after it.
			/// </summary>
			private AnimationClip GetCharacterAnimation(string clipId)
			{
				foreach (var name in CharacterNames())
				{
					var path = name + "@" + clipId;
					
					AnimationClip clip;
					if (TryGetAnimationClip(path, out clip))
					{
						return clip;
					}
				}
		
				return null;
			}
			
			private IEnumerable<string> CharacterNames()
			{
				yield return characterName;
				if(characterName == "bratling")
				{
					yield return "worker";
				}
			}
			
			private bool TryGetAnimationClip(string clipName, out AnimationClip clip)
			{
				clip = LoadAnimationClip(clipName);
				return clip != null;
			}

			/// <summary>
			/// Case-insensitive match on the asset name that returns the first hit in hierarchy
			/// order; each call walks the asset hierarchy again.
			/// </summary>
			private AnimationClip LoadAnimationClip(string clipId)
			{
				clipId = clipId.ToLower();
				foreach (var prop in AnimationClips())
				{
					if (prop.name.ToLower() == clipId)
					{
						return (AnimationClip)prop.pptrValue;
					}
				}
				return null;
			}
			
			/// <summary>
			/// Walks every descendant of the entry found for mainAssetInstanceId under the search
			/// filter and yields entries that are not folders. Entries with children that are not
			/// folders, such as assets holding sub-assets, are added to expanded so Next descends
			/// into them. The same HierarchyProperty instance is yielded each time and moves on
			/// with Next, so callers must read it before advancing.
			/// </summary>
			private IEnumerable<HierarchyProperty> AnimationClips()
			{
				var property = new HierarchyProperty(HierarchyType.Assets);
				property.SetSearchFilter("AnimationClip", 2);
		
				var mainAssetInstanceId = InternalClass.CallStatic<int>("AssetDatabase.GetMainAssetInstanceID", "Assets");
				
				if (!property.Find(mainAssetInstanceId, null))
				{
					yield break;
				}
		
				var originalDepth = property.depth;
				
				var expanded = new int[] { mainAssetInstanceId };
				// Stops at the first entry that is back at or above the starting depth.
				while (property.Next(expanded) && property.depth > originalDepth)
				{
					if (!property.isFolder)
					{
						yield return property;
					}
					if (property.hasChildren && !property.isFolder)
					{
						Array.Resize(ref expanded, expanded.Length + 1);
						expanded[expanded.Length - 1] = property.instanceID;
					}
				}
			}
		}
		
		/// <summary>
		/// Prefers the VisualController's assignment, then a SageController whose retarget is an
		/// AnimationAssignment; returns null if neither applies.
		/// </summary>
		public static AnimationAssignment Find(GameObject g)
		{
			var controller = g.GetComponent<VisualController>();
			if (controller != null && controller.animationAssignment != null)
			{
				return controller.animationAssignment;
			}
			var sageController = g.GetComponent<SageController>();
			if (sageController != null && sageController.retarget != null && sageController.retarget is AnimationAssignment)
			{
				return (AnimationAssignment)sageController.retarget;
			}
			return null;
		}

		/// <summary>
		/// Builds the exported form of every assignment in array order. eventInfo is a cache shared
		/// across calls: a clip's events are read from AnimationUtility once and reused for later
		/// variations or assets using the same clip. Variations without a clip are skipped, so an
		/// exported entry can have fewer variations than the assignment, or none.
		/// </summary>
		public Seltalia.Shared.ServerAnimationAssignment GenerateServerAnimationData(Dictionary<AnimationClip, Seltalia.Shared.ServerAnimationEventInfo[]> eventInfo)
		{
			var serverAnimationAssignment = new Seltalia.Shared.ServerAnimationAssignment();

			serverAnimationAssignment.AssignmentId = name;
			serverAnimationAssignment.Assignments = new Seltalia.Shared.ServerAssignmentInfo[assignments.Length];

			for (var i = 0; i < assignments.Length; i++)
			{
				var assignment = assignments[i];
				var serverAssignment = new Seltalia.Shared.ServerAssignmentInfo();

				serverAssignment.AnimationId = assignment.clipId;

				var clips = new List<Seltalia.Shared.ServerAnimationClipInfo>();
				for (var j = 0; j < assignment.variations.Length; j++)
				{
					var variation = assignment.variations[j];

					if (variation.clip == null)
					{
						continue;
					}

					var clipInfo = new Seltalia.Shared.ServerAnimationClipInfo();

					clipInfo.Clip = variation.clip.name;
					clipInfo.Length = variation.clip.length;
					clipInfo.Speed = variation.speed;
					clipInfo.Weight = variation.weight;

					Seltalia.Shared.ServerAnimationEventInfo[] eventArray;
					if (!eventInfo.TryGetValue(variation.clip, out eventArray))
					{
						var unityEvents = AnimationUtility.GetAnimationEvents(variation.clip);
						eventArray = new Seltalia.Shared.ServerAnimationEventInfo[unityEvents.Length];
						for (var k = 0; k < unityEvents.Length; k++)
						{
							var eventAnimation = unityEvents[k];
							eventArray[k] = new Seltalia.Shared.ServerAnimationEventInfo
							{
								FunctionName = eventAnimation.functionName,
								Time = eventAnimation.time
							};
						}

						eventInfo.Add(variation.clip, eventArray);
					}

					clipInfo.Events = eventArray;

					clips.Add(clipInfo);
				}

				serverAssignment.Variations = clips.ToArray();

				serverAnimationAssignment.Assignments[i] = serverAssignment;
			}

			return serverAnimationAssignment;
		}
	}
}
