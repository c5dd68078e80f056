using UnityEditor;
using UnityEngine;
using System.Collections.Generic;
using Seltalia.Client;
using System.Linq;
using Seltalia.Shared;
using System;

/// <summary>
/// Purpose of this class:
/// The server has a fixed list of templates. We do not want to change the server runtime too much.
/// On the client and in the editor, Template.cs is used to represent each server template, with all static data.
/// Template instances get connected to a clientside GameObject (prefab) to store positions or other visible
/// components. After initialisation, this extra data is mostly ignored or for rendering only - the Template
/// instances are considered the truth to be used by the server.
/// 
/// In the game runtime, templates get connected to a GameObject by array - a client game object always has
/// the same index as the server's template idx. This ensures fast access and easy-code placement at the cost of
/// not being able to rearrange client templates.
/// 
/// The editor on the other side would be perfectly fine with a flexible mapping (n : m) and some sort
/// of back-reference for templates that don't have a ClientPrefab attached, but unity does neither allow
/// unorded arrays, nor is there an efficient way to detect which object reman selected as namechange of a
/// single object in a large array would result in a complete rescan of the array.
/// In the end, a single array with one-to-one data is much faster for the editor to use at the cost of being
/// awkward to use. = TemplateToggle / TemplateManager
/// 
/// There is the additional benefit that the Editor itself does not need the client prefabs. Templates and their default values should be ok to store without any references to client GOs.
/// </summary>

public class TemplateManager {
    static Seltalia.Client.DungeonInitializer dungeon;
	static Dictionary<int,Seltalia.Client.Template> runtimeTemplates; 

    #region Editor API

    public static bool IsInitialized {
        get { return (dungeon != null); }
    }

    public static void RegisterDungeonInitializer(DungeonInitializer dun)
    {
        // Only one initializer may be registered at a time; a second registration without
        // unregistering first trips this assert.
        LoggingBase<UnityEngine.Object>.Assert(dungeon == null, "Calling RegisterDungeonInitializer() but instance already set");
        LoggingBase<UnityEngine.Object>.Assert(runtimeTemplates == null);


        dungeon = dun;
        runtimeTemplates = new Dictionary<int, Template>();

        locTransCache = new List<LocationTransformEntry>();
        if (Application.isPlaying == false)
        {
            // Moved objects are polled each editor frame only outside play mode; in play mode the
            // template data is not written back.
            EditorApplication.update += OnEditorUpdate;
        }

        // Templates must be in memory before the hierarchy callback runs, because
        // SetClientPrefabIndicies and the orphan checks only see loaded Template objects.
        ForceLoadAllTemplates(); // hack to ensure that all templates are in memory

        if (dungeon != null)
        {
            // NOTE: we could use OnHierarchyChangeForGameObject, but this might lead to lagging as it gets called WAY more often than onHierarchyChanged, especially in the terrain editor
            EditorApplication.hierarchyWindowChanged += OnHierarchyChanged;
        }
    }

    public static void UnRegisterDungeonInitializer(DungeonInitializer dun)
    {
        LoggingBase<UnityEngine.Object>.Assert(dungeon == dun, "Calling UnRegisterDungeonInitializer() but instance not set to owner.");
        LoggingBase<UnityEngine.Object>.Assert(runtimeTemplates != null);

        dungeon = null;
        runtimeTemplates = null;
        if (Application.isPlaying == false)
        {
            EditorApplication.update -= OnEditorUpdate;
        }
        locTransCache = null;
        EditorApplication.hierarchyWindowChanged -= OnHierarchyChanged;
    }

    private static void OnHierarchyChanged()
    {
        if (dungeon == null || dungeon.AllSceneTemplates == null || Application.isPlaying)
        {
            return;
        }


        // Removing an entry invalidates the enumerator, so each removal restarts the scan from the
        // start; the loop ends only after a full pass removes nothing.
        retry:
        foreach (var t in dungeon.AllSceneTemplates)
        {
            if (t == null)
            {
                // this seems to happen here because of errors that got fixed later on
                _EditorRemoveTemplate(t);
                goto retry;
            }

            // A root template (no Parent) whose scene object is gone is orphaned and is dropped;
            // child templates are kept even without their own object.
            if (t.Parent == null && t.NonInheritedClientPrefab == null)
            {
                if (t.EntityId == 0)
                {
                    // EntityId 0 is not matched by _EditorRemoveTemplate, so this entry is removed here directly.
                    dungeon.AllSceneTemplates.Remove(t);
                    GameObject.DestroyImmediate(t);
                    EditorUtility.SetDirty(dungeon);
                }
                else
                {
                    _EditorRemoveTemplate(t);
                }
                goto retry;
            }
        }
    }

    public static void SetClientPrefabIndicies(List<Pair<string, int>> clientPrefabIndicies)
    {
        // Intended to run once per registration on an empty map; the Clear keeps it empty even if
        // the assert is skipped.
        LoggingBase<UnityEngine.Object>.Assert(runtimeTemplates.Count == 0);
        runtimeTemplates.Clear();

        Dictionary<string, Template> temp = new Dictionary<string, Template>();
        foreach (var t in Resources.FindObjectsOfTypeAll<Template>())
        {
            // Templates are matched by their ToString text, so two templates with the same text
            // cannot both be mapped; the first one found wins.
            if (temp.ContainsKey(t.ToString()))
            {
                LoggingBase<UnityEngine.Object>.Assert(false, "duplicate: {0}", t.ToString());
            }
            else
            {
                temp.Add(t.ToString(), t);
            }
        }


        foreach (var names in clientPrefabIndicies)
        {
            Template t;
            // Names with no loaded template leave t null and are skipped silently.
            temp.TryGetValue(names.First, out t);

            if (t != null)
            {
                LoggingBase<UnityEngine.Object>.Assert(!runtimeTemplates.ContainsKey(names.Second), "Cannot assign two different GameObjects to the same ClientPrefabId: [{0}] {1}",
                    names.Second, t);
                // When an index is listed twice, the first pairing is kept and later ones are
                // ignored.
                if (!runtimeTemplates.ContainsKey(names.Second))
                {
                    runtimeTemplates.Add(names.Second, t);
                }
            }

        }
    }

    public static Template GetRuntimeTemplate(int templateIndex)
    {
        Template t;
        runtimeTemplates.TryGetValue(templateIndex, out t);
        return t;
    }

    public static IEnumerable<Template> _EditorAllReferences()
    {
        if (dungeon == null || dungeon.AllSceneTemplates == null)
        {
            return EvilEnumerable.Empty<Template>();
        }
        return dungeon.AllSceneTemplates;
    }

    public static Template FindTemplate(GameObject clientGameObject)
    {
        if (clientGameObject != null && dungeon != null && dungeon.AllSceneTemplates != null)
        {
            foreach (var t in dungeon.AllSceneTemplates)
            {
                if (t != null && (t.ClientPrefab == clientGameObject))
                {
                    return t;
                }
            }
        }
        return null;
    }
    public static Template FindTemplate(int id)
    {
        return _EditorAllReferences().FirstOrDefault(t => t != null && t.EntityId == id);
    }


    [MenuItem("Dungeons/Debug/ForceLoadAllTemplates")]
    public static void ForceLoadAllTemplates()
    {
        Profiler.BeginSample("TemplateTools.ForceLoadAllTemplates");
        // yes, this loads ALL assets in the project to find templates.
        // Otherwise hot, this should only run once per compile & play
        foreach (var s in AssetDatabase.GetAllAssetPaths())
        {
            var path = s.ToLowerInvariant();
            if (path.StartsWith("assets/templates/") && s.EndsWith(".asset"))
            {
                AssetDatabase.LoadAssetAtPath<Seltalia.Client.Template>(path);
            }
        }
        Profiler.EndSample();
    }
    #endregion

    static void OnEditorUpdate()
    {
        LoggingBase<UnityEngine.Object>.Assert(!Application.isPlaying);
        if (Application.isPlaying)
        {
            return;
        }
        ScanForMovedClientObjects();
    }

    public static int GetNextFreeId()
    {
        var d = dungeon;
        if (d == null || d.AllSceneTemplates == null)
        {
            // Returns 0 when there is no dungeon; _EditorRemoveTemplate treats EntityId 0 like a
            // null entry.
            return 0;
        }


        // A value of -1 means not computed yet: it is seeded once from the highest EntityId in the
        // scene, with null entries counting as 0, and from then on only incremented. For example,
        // ids 3, 7 and 5 give 8 next, then 9.
        if (d.maxServerId == -1)
        {
            d.maxServerId = (d.AllSceneTemplates.Any()) ? d.AllSceneTemplates.Select(t => (t == null) ? 0 : t.EntityId).Max() : 0;
        }

        DebugUtils.Assert(d.maxServerId >= 0);
        d.maxServerId++;
        return d.maxServerId;
    }

    public static Template AddDynamicTemplate(GameObject useAsAttachedClientObject)
    {
        if (Application.isPlaying)
        {
            return null;
        }
        var dun = dungeon;
        if (dun == null)
        {
            return null;
        }

        var t = Template.CreateDynamicSceneTemplate(GetNextFreeId()); // dynamic
        dun.AllSceneTemplates.Add(t);
        if (useAsAttachedClientObject != null)
        {
            t._EditorSetClientPrefab(useAsAttachedClientObject);
        }
        else
        {
            AttachClientPrefabIfNecessary(t);
        }
        EditorUtility.SetDirty(dun);
        return t;
    }


    public static Template AddTemplate(Template template, GameObject useAsAttachedClientObject)
    {
        if (Application.isPlaying || dungeon == null || template == null || template.IsSceneTemplate)
        {
            return null;
        }

        var t = template.CreateSceneTemplate(GetNextFreeId());
        dungeon.AllSceneTemplates.Add(t);
        if (useAsAttachedClientObject != null)
        {
            t._EditorSetClientPrefab(useAsAttachedClientObject);

            DefaultFolderFor.Place(useAsAttachedClientObject, t, false);
        }
        else
        {
            AttachClientPrefabIfNecessary(t);
        }
        EditorUtility.SetDirty(dungeon);

        // An owner dragged in with the drop takes precedence; the guess from TryFindGoodOwner is
        // only used when no valid owner came with the drop and the template has none yet.
        var ownerProp = DragAndDrop.GetGenericData("OwnerEn");
        if (ownerProp != null && ownerProp is OwnerEn && (OwnerEn)ownerProp != OwnerEn.Invalid)
        {
            t.Owner = (OwnerEn)ownerProp;
        }
        else if (EvilSettings.SetOwnerIntelligent && t.Owner == OwnerEn.Invalid)
        {
            OwnerEn newOwner = TryFindGoodOwner(t);
            if (newOwner != OwnerEn.Invalid)
            {
                t.Owner = newOwner;
            }
        }

        // Uses Unity's implicit bool conversion, so an object that was destroyed is treated as
        // absent.
        if (useAsAttachedClientObject)
        {
            useAsAttachedClientObject.SendMessage("OnEditorAttachedTemplate",
                SendMessageOptions.DontRequireReceiver);
        }
        // Registers the template for position write-back, but only if it has a Location component
        // and a client object.
        AddScanMovedClientObjects(t);
        return t;
    }

    private static OwnerEn TryFindGoodOwner(Template t)
    {
        var go = t.ClientPrefab;
        if (go == null)
        {
            return OwnerEn.Invalid;
        }
        // Only templates that include "Hero" get a player owner. Everything else becomes
        // SinglePlayer.
        if (t.GetIncludesAndSelf().Any(s => s.Name == "Hero"))
        {
            // an object owned by a player might be behind a single player copy -
            // avoid chosing that instead of the regular multiplayer template

            for (var i = OwnerEn.Player1; i <= OwnerEn.Player10; i++)
            {
                IComponentAccess p = PlayerStatsClient._EditorFind(i);
                if (p == null)
                {
                    continue;
                }
                var other = p.Entity as Template;
                if (other == null || other.ClientPrefab == null)
                {
                    continue;
                }

                if (other.ClientPrefab.GetComponent<InsideTerrain>() == null)
                {// what we are looking for is not part of terrain wizard, so this should be a real remote player
                    return i;
                }
            }

            return OwnerEn.Invalid;
        }
        else
        {
            return OwnerEn.SinglePlayer;
        }
    }

    public static Template AddTemplateAsChild(Template parent, string subName)
    {
        if (Application.isPlaying || dungeon == null || parent == null || parent.IsSceneTemplate == false)
        {
            return null;
        }

        var t = parent.CreateSceneTemplateAsChild(GetNextFreeId(), subName);
        dungeon.AllSceneTemplates.Add(t);
        EditorUtility.SetDirty(dungeon);
        AddScanMovedClientObjects(t);
        return t;
    }

    public static void RemoveTemplate(Template t)
    {
        if (t == null)
        {
            return;
        }
        if (t.IsSceneTemplate == false)
        {
            return;
        }

        // Only scene instances are destroyed; persistent assets such as prefabs on disk are left
        // alone.
        if (t.ClientPrefab != null && EditorUtility.IsPersistent(t.ClientPrefab) == false)
        {
            GameObject.DestroyImmediate(t.ClientPrefab);
        }
        _EditorRemoveTemplate(t);
    }

    public static void _EditorRemoveTemplate(Template t)
    {
        if (Application.isPlaying)
        {
            return;
        }
        if (dungeon == null || dungeon.AllSceneTemplates == null)
        {
            return;
        }
        // EntityId 0 is treated as unassigned, so the call falls through to sweeping null entries
        // instead of matching by id.
        if (t != null && t.EntityId == 0)
        {
            t = null;
        }

        if (t != null)
        {
            // remove child templates first
            foreach (Template c in t.NonInheritedChilds)
            {
                _EditorRemoveTemplate(c);
            }
        }
        // Iterates backwards so that RemoveAt does not shift the indices still to be visited.
        for (int i = dungeon.AllSceneTemplates.Count - 1; i >= 0; i--)
        {
            if ((t == null && dungeon.AllSceneTemplates[i] == null) || // deletes null entries
                (dungeon.AllSceneTemplates[i] != null && t != null && dungeon.AllSceneTemplates[i].EntityId == t.EntityId)) // deletes other entries
            {
                if (dungeon.AllSceneTemplates[i] != null)
                {
                    GameObject.DestroyImmediate(dungeon.AllSceneTemplates[i]);
                }

                dungeon.AllSceneTemplates.RemoveAt(i);
            }
        }
        EditorUtility.SetDirty(dungeon);
    }

    public static void _EditorScanForMissingClientObjects()
    {
        if (dungeon != null)
        {
            // Iterates backwards for the same reason; a template whose client object was deleted
            // is removed along with it.
            for (int i = dungeon.AllSceneTemplates.Count - 1; i >= 0; i--)
            {
                var t = dungeon.AllSceneTemplates[i];
                DebugUtils.Assert(t != null, "_EditorScanForMissingClientObjects found a Null template. No idea what this means.");
                if (t && t.IsClientPrefabMissing)
                {
                    // the client GO was deleted, that means we delete the template, too.
                    // in some cases it might be preferable to re-create the GO, but then again
                    // people deleting a template instead of just a clientside component is our most
                    // prominent use-case.
                    if (dungeon.AllSceneTemplates[i] != null)
                    {
                        GameObject.DestroyImmediate(dungeon.AllSceneTemplates[i]);
                    }
                    dungeon.AllSceneTemplates.RemoveAt(i);
                }
            }
        }
    }

    public static void AttachClientPrefabIfNecessary(Template t)
    {
        // Only root templates get a scene object; children are represented through their parent's
        // object.
        if (t.Parent != null)
        {
            return;// only root
        }
        var oldGO = t.ClientPrefab;
        GameObject newGO = null;
        if (oldGO != null)
        {
            newGO = oldGO.CreatePrefabIfPossible<GameObject>();
        }
        else
        {
            // A template without an object gets an empty GameObject, placed at its Location value
            // when it has one.
            newGO = new GameObject(t.ToDisplayString());
            IComponentAccess loc = t.Cmp<Seltalia.Server.Location>();
            if (loc != null)
            {
                newGO.transform.SetPosHead(loc.GetValue<PosHead>("Location"));
            }
        }
        t._EditorSetClientPrefab(newGO);

        dungeon.SetEvilDirty();

        DefaultFolderFor.Place(newGO, t, true);
    }

    class LocationTransformEntry {
        public Transform Transform;
        public Template Template;
        public Vector3 LastSeenPosition;
        public Quaternion LastSeenRotation;
    }
    static List<LocationTransformEntry> locTransCache;

    public static void AddScanMovedClientObjects(Template t) {
		if( t.ClientPrefab != null && t.Has<Seltalia.Server.Location>() )
		{
			locTransCache.Add( new LocationTransformEntry()
			{
				Transform = t.ClientPrefab.transform,
				Template = t,
				LastSeenPosition = t.ClientPrefab.transform.position,
				LastSeenRotation = t.ClientPrefab.transform.rotation
			});
		}
    }


    public static void ScanForMovedClientObjects()
    {
        Profiler.BeginSample("ScanForMovedClientObjects");
        bool needcompress = false;
        // Entries whose object or template is gone are set to null during the loop and compacted
        // once afterwards, so the list is not resized while it is being indexed.
        for (int i = 0; i < locTransCache.Count; i++)
        {
            var cur = locTransCache[i];
            if (cur == null || cur.Transform == null || cur.Template == null)
            {
                locTransCache[i] = null;
                needcompress = true;
            }
            else
            {
                var pos = cur.Transform.position;
                var rot = cur.Transform.rotation;
                // The value is only written back when the position or rotation actually changed,
                // so objects at rest cost just the comparison.
                if (pos != cur.LastSeenPosition || rot != cur.LastSeenRotation)
                {
                    cur.Template.Cmp<Seltalia.Server.Location>().SetValue("Location", new PosHead(pos.ToPos(), rot.ToHeading()));
                    cur.LastSeenPosition = pos;
                    cur.LastSeenRotation = rot;
                }
            }
        }
        if (needcompress == true)
        {
            locTransCache.RemoveAll(Utils.IsNull);
        }
        
        Profiler.EndSample();
    }
}
