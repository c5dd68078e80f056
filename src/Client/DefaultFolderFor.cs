#define DEBUG

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Seltalia.Client {
	[ExecuteInEditMode]
	public class DefaultFolderFor : MonoBehaviour {
		public GroupsEn type;
		public Seltalia.Shared.OwnerEn owner;
		public int region = -1;

		public enum GroupsEn
		{
			AllGroups,
			Other,
			Scripts,
			Traps,
			Doors,
			Unit,
			Waypoints,
			Trigger_Areas,
			Rooms,
		}

		static Dictionary<GroupsEn, List<DefaultFolderFor>> sortByType = new Dictionary<GroupsEn,List<DefaultFolderFor>>();

		protected void OnEnable()
		{
			if (!Application.isPlaying)
			{
				ListUtils.AddToList(sortByType, type, this);
			}
		}

		protected void OnDisable()
		{
			if (!Application.isPlaying)
			{
				ListUtils.RemoveFromList(sortByType, type, this);
			}
		}

		static bool updateRegistered = false;

		public static void Place(GameObject go, Template template, bool putIntoServerIfNothingMatches)
		{
			if (EvilSettings.SetOwnerIntelligent) return;
			if (template.Has<Seltalia.Server.CombatTest>()) return;
			// when starting a drag and drop from the project window, the prefab will be created in the DnD-Manager before it is placed into the scene
			// postphone the action until dropping is done
			if (IsInDraggedAndDrop(go))
			{
				if (!updateRegistered)
				{
					UpdateAlwaysCaller.Update += UpdateAlwaysCaller_Update;
					updateRegistered = true;
				}
				later.Add(new LaterEntry { go = go, template = template, putIntoServerIfNothingMatches = putIntoServerIfNothingMatches });
				return;
			}

			string name = template.GetGroup().Replace(' ', '_');

			GroupsEn groupEnum;
			List<DefaultFolderFor> l;
			if (Enum<GroupsEn>.TryParse(name, out groupEnum))
			{
				if (sortByType.TryGetValue(groupEnum, out l))
				{
					if (CheckPlacement(l, go, template, groupEnum)) return;
				}
				if (sortByType.TryGetValue(GroupsEn.AllGroups, out l))
				{
					if (CheckPlacement(l, go, template, groupEnum)) return;
				}
			}

			if (putIntoServerIfNothingMatches)
			{
				go.PutIntoHierarchy("Server", name);
			}
		}

		static bool IsInDraggedAndDrop(UnityEngine.Object o)
		{
#if UNITY_EDITOR
			if (UnityEditor.DragAndDrop.objectReferences.Length == 0) return false; // no dnd
			var parent = UnityEditor.PrefabUtility.GetPrefabParent(o);
			if (parent == null) return false;
			return UnityEditor.DragAndDrop.objectReferences.Contains(parent);
#else
			return false;
#endif
		}

		struct LaterEntry
		{
			public GameObject go;
			public Template template;
			public bool putIntoServerIfNothingMatches;
		}

		static List<LaterEntry> later = new List<LaterEntry>();

		static void UpdateAlwaysCaller_Update()
		{
			for (int i = later.Count-1; i >= 0; i--)
			{
				LaterEntry entry = later[i];
				if (entry.go == null)
				{
					later.RemoveAt(i);
				}
				else if (!IsInDraggedAndDrop(entry.go))
				{
					later.RemoveAt(i);
					Place(entry.go, entry.template, entry.putIntoServerIfNothingMatches);
				}
			}
			if (later.Count == 0)
			{
				UpdateAlwaysCaller.Update -= UpdateAlwaysCaller_Update;
				updateRegistered = false;
			}
		}

		static bool CheckPlacement(List<DefaultFolderFor> l, GameObject go, Template template, GroupsEn group)
		{
			for (int matching = 0; matching < 3; matching++)
			{
				foreach (DefaultFolderFor entry in l)
				{
					bool ownerMatching = template.Owner == entry.owner;
					bool regionMatching = go.transform.position.ToPos().PosToRegionIndex() == entry.region;

					if (ownerMatching)
					{
						if (regionMatching)
						{
							return entry.Place(go);
						}
					}
					if (matching > 0)
					{
						if (regionMatching)
						{
							if (template.Owner == Seltalia.Shared.OwnerEn.Neutral)
							{
								return entry.Place(go);
							}
						}
					}		
					if (matching > 1)
					{
						if (ownerMatching)
						{
							if (entry.region == -1)
							{
								return entry.Place(go);
							}
						}
					}		
					if (matching > 2)
					{
						if (entry.region == -1)
						{
							if (entry.owner == Seltalia.Shared.OwnerEn.Neutral)
							{
								return entry.Place(go);
							}
						}
					}
				}
			}
			return false;
		}

		bool Place(GameObject go)
		{
			go.transform.parent = transform;
			return true;
		}
	}
}
