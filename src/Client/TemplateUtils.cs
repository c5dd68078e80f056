using System;
using Seltalia.Server.Serialization;

#if DEBUG
using UnityEditor;
using UnityEngine;
using System.Diagnostics;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [InitializeOnLoad]
    public static class TemplateUtils
    {
        static bool skipDialogsUntilNextFrame = false;
        static Stopwatch timer = new Stopwatch();

        static TemplateUtils()
        {
            UpdateAlwaysCaller.Update += OnUpdate;
        }

        static void OnUpdate()
        {
            skipDialogsUntilNextFrame = false;
            timer.Stop();
            timer.Reset();
        }

        static bool CheckIfEntityIsUsed(Template temp, IPropertyAccess property, int entityId, bool logUsingEntity)
        {
            bool foundUsing = false;
            if (property == null)
            {
                return false;
            }

            foreach (var child in property.Childs)
            {

                //check if one of the childs is the entity itself
                foundUsing |= CheckIfEntityIsUsed(temp, child, entityId, logUsingEntity);
                if (foundUsing && !logUsingEntity)
                {
                    return true;
                }

                if (child.Value == null)
                {
                    continue;
                }
                if (typeof(Entity).IsAssignableFrom(child.DynamicType) || typeof(IComponent).IsAssignableFrom(child.DynamicType))
                {
                    string ent = child.Value;
                    string[] arr = child.Value.Split('.');
                    if (arr != null && arr.Length > 1)
                    {
                        ent = arr[0];
                    }
                    if (EntitySerializer.ParseEntityId(child.Value) == entityId)
                    {
                        foundUsing = true;
                        if (!logUsingEntity)
                        {
                            break;
                        }
                        Log.Info(temp.ClientPrefab, "Entity [{0}] is used by: [{1}] {2}; property: {3}", entityId, temp.EntityId, temp.Name, child.GetEditorPropertyId());
                    }
                }
            }

            return foundUsing;
        }


        static bool IsStupidUnityPlayChange()
        {
            if (Application.isPlaying || EditorApplication.isPlayingOrWillChangePlaymode || EditorApplication.isCompiling)
            {
                return true;
            }

            //When exiting PlayMode, Unity fires some OnDestroy events
            //We can recognize these via the stack trace :-/
            StackTrace stackTrace = new StackTrace();
            System.Reflection.MethodBase lastMethod = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetMethod();
            if (lastMethod.Name == "OnDestroy")
            {
                return true;
            }
            foreach (var item in stackTrace.GetFrames())
            {
                if (item.GetMethod().Name.StartsWith("BuildPlayer"))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool CheckIfEntityIsUsed(int entityId, bool logUsingEntity)
        {
            bool foundUsing = false;
            foreach (var temp in TemplateManager._EditorAllReferences())
            {
                if (temp.EntityId == entityId)
                {
                    continue;
                }

                foreach (var component in temp.Components)
                {
                    if (component == null)
                    {
                        continue;
                    }

                    foreach (var prop in component.Childs)
                    {
                        foundUsing |= CheckIfEntityIsUsed(temp, prop, entityId, logUsingEntity);
                        if (foundUsing && !logUsingEntity)
                        {
                            return true;
                        }
                    }
                }
            }

            return foundUsing;
        }

        [MenuItem("Dungeons/Debug/Check if selected Entity is used")]
        public static void CheckIfSelectedEntityIsUsed()
        {
            if (!EvilSettings.DisableIntrusiveWarnings && !IsStupidUnityPlayChange() && Selection.gameObjects != null)
            {
                bool foundUsing = false;
                foreach (var go in Selection.gameObjects)
                {
                    int entityId = go.GetServerEntityId();
                    if (entityId == 0)
                    {
                        continue;
                    }
                    foundUsing |= CheckIfEntityIsUsed(entityId, true);
                }

                if (!foundUsing)
                {
                    Log.Info("Selected Entities are currently not used - hurray!");
                }
            }
        }
    }
}
#endif
