/*
 * Mirrors the components of a source GameObject onto the camera of every open SceneView. The
 * source is referenceCamera's GameObject, or this object when none is set. On enable and on every
 * editor Update, CreateTargets matches the ProxyTarget array to SceneView.sceneViews.
 * UpdateComponents then adds missing component types with copied serialized values and syncs their
 * enabled state. It also destroys its own copies whose type is gone from the source. Only
 * components added here are recorded in createdComponents, and only those are ever destroyed. On
 * disable, all of them are removed.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using UnityEditor;

[ExecuteInEditMode]
public class SceneViewCameraProxy : MonoBehaviour
{
    /// <summary>
    /// Not serialized, so it is rebuilt from the open scene views rather than restored.
    /// </summary>
    [NonSerialized]
    public ProxyTarget[] targets;

    // Reference the original camera. Other components should be able to apply to the original
    // without breaking editor features.
    [SerializeField]
    public Camera referenceCamera;

    [ContextMenu("Select Scene Camera")]
    void SelectSceneCamera()
    {
        if (targets.Length > 0)
        {
            // Selects the camera of the first scene view target.
            Selection.activeObject = targets[0].camera;
        }
    }

    void OnEnable()
    {
        CreateTargets();
        UpdateComponents();
    }

    void OnDisable()
    {
        DeleteAllCreatedComponents();
    }

    void DeleteAllCreatedComponents()
    {
        // With an empty source list every created copy counts as missing, so all copies are
        // destroyed. Components that were already on the view cameras are left untouched.
        Component[] emptyComponents = new Component[0];
        for (int i=0; i<targets.Length; i++)
        {
            UpdateComponents(i, emptyComponents);
        }
    }

    void CreateTargets()
    {
        if (targets == null)
        {
            targets = new ProxyTarget[0];
        }

        // Mark and sweep: all entries are marked unused, entries for views still open are marked
        // used, and the rest are removed below.
        for (int i=0; i<targets.Length; i++)
        {
            targets[i].used = false;
        }

        for (int i = 0; i < SceneView.sceneViews.Count; i++)
        {
            SceneView sceneview = SceneView.sceneViews[i] as SceneView;

            int index = GetTargetIndex(sceneview);

            targets[index].sceneview = sceneview;
            targets[index].camera = sceneview.camera;
            targets[index].used = true;
        }

        for (int i = targets.Length-1; i >= 0; i--)
        {
            if (!targets[i].used)
            {
                // Swap-remove: the last entry fills the gap and the array shrinks. Walking
                // backwards means the moved entry was already checked. Entry order is not kept.
                targets[i] = targets[targets.Length - 1];
                Array.Resize(ref targets, targets.Length - 1);
            }
        }
    }

    int GetTargetIndex(SceneView sceneview)
    {
        // Linear search by SceneView reference. On a miss, an entry with an empty created list is
        // appended, and the caller sets its camera and used flag.
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].sceneview == sceneview)
            {
                return i;
            }
        }

        int newIndex = targets.Length;

        Array.Resize(ref targets, targets.Length + 1);
        targets[newIndex].sceneview = sceneview;
        targets[newIndex].createdComponents = new List<Component>();

        return newIndex;
    }

    // Called in the editor.
    public void Update()
    {
        CreateTargets();
        UpdateComponents();
    }

    void UpdateComponents()
    {
        // Transform, Camera and this proxy are filtered out by GetComponents.
        Component[] components = GetComponents(referenceCamera != null ? referenceCamera.gameObject : this.gameObject);

        for (int i = 0; i < targets.Length; i++)
        {
            UpdateComponents(i, components);
        }
    }

    void UpdateComponents(int index, Component[] components)
    {
        Camera cam = targets[index].camera;
        if (cam == null)
        {
            return;
        }

        GameObject gameObject = cam.gameObject;

        for (int i = 0; i < components.Length; i++)
        {
            Component component = components[i];
            Type type = component.GetType();
            // Matched by exact type and by the first component of that type, so two source
            // components of one type map to a single target component.
            Component targetComponent = gameObject.GetComponent(type);

            if (targetComponent == null)
            {
                targetComponent = gameObject.AddComponent(type);
                targets[index].createdComponents.Add(targetComponent);
                Behaviour createdBehaviour = targetComponent as Behaviour;
                if (createdBehaviour != null)
                {
                    createdBehaviour.enabled = false; // Leave late update time slot available
                }
                // Copies the source's serialized field values into the new component.
                EditorUtility.CopySerialized(component, targetComponent);
                if (createdBehaviour != null)
                {
                    createdBehaviour.enabled = true;
                }
                continue;
            }

            Behaviour targetBehaviour = targetComponent as Behaviour;
            Behaviour sourceBehaviour = component as Behaviour;
            // Acts only when enabled states differ. A disabled copy is refreshed from the source
            // before it is turned back on, so it picks up edits made meanwhile.
            if (targetBehaviour != null && sourceBehaviour != null && targetBehaviour.enabled != sourceBehaviour.enabled)
            {
                if (!targetBehaviour.enabled)
                {
                    EditorUtility.CopySerialized(component, targetComponent);
                }
                targetBehaviour.enabled = sourceBehaviour.enabled;
            }
        }

        // Only runs when copies exist. A copy is kept when a source
        // component of the same type still exists.
        if (targets[index].createdComponents.Count > 0)
        {
            List<Component> createdComponents = targets[index].createdComponents;

            // Iterates backwards so RemoveAt does not skip the next element.
            for (int i = createdComponents.Count - 1; i >= 0; i--)
            {
                Component component = createdComponents[i];

                bool found = false;
                for (int j = 0; j < components.Length; j++)
                {
                    // A copy survives while any source component has the same exact type.
                    if (component.GetType() == components[j].GetType())
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    continue;
                }

                DestroyImmediate(component);
                createdComponents.RemoveAt(i);
            }
        }
    }

    Component[] GetComponents(GameObject source)
    {
        Component[] components = source.GetComponents<Component>();
        if (components == null)
        {
            return null;
        }

        for (int i = components.Length-1; i >= 0; i--)
        {
            // Excludes the Transform and Camera the view camera already has, and the proxy itself
            // so it does not replicate onto view cameras. The same swap-remove as in CreateTargets
            // applies.
            if (components[i] is Transform || components[i] is Camera || components[i] == this)
            {
                components[i] = components[components.Length-1];
                Array.Resize(ref components, components.Length-1);
            }
        }

        return components;
    }

    /// <summary>
    /// A struct, so entries are updated through targets[index] in place; createdComponents is a
    /// shared list reference, so a local copy of it still edits the entry's list.
    /// </summary>
    public struct ProxyTarget
    {
        public bool used;
        public SceneView sceneview;
        public Camera camera;
        public List<Component> createdComponents;
    }
}
