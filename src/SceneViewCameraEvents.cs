/*
 * Adjusts an editor scene view's camera before each scene GUI pass. On enable it finds the
 * SceneView whose camera is the Camera on this object and subscribes to a pre-scene-GUI hook and
 * the SceneView GUI delegate. For that view it applies the configured clip planes and an optional
 * field of view. It stops the perspective-to-orthographic animation at its halfway point and caps
 * the perspective view size at 250. SceneView's non-public fields are read by reflection, through
 * InternalClass or directly with FieldInfo.
 */
using UnityEngine;

using System;
using System.Reflection;
using Seltalia.Shared;

using UnityEditor;
using UnityEditor.AnimatedValues;

using Seltalia.Client;

[ExecuteInEditMode]
public class SceneViewCameraEvents : MonoBehaviour
{
    /// <summary>
    /// Zero leaves the camera's field of view alone; only values above 0.01 are applied.
    /// </summary>
    public float fieldOfView = 0;

    public float nearClipPlane = 0.5f;
    public float farClipPlane = 424.26407f;

    SceneView sceneView;
    Camera sceneCamera;

    /// <summary>
    /// Prevents adding the same handlers twice when OnEnable runs again.
    /// </summary>
    bool eventsRegistered = false;

    void OnEnable()
    {
        sceneView = null;
        sceneCamera = GetComponent<Camera>();
        if (sceneCamera != null)
        {
            foreach (SceneView sv in SceneView.sceneViews)
            {
                // If several views share this camera, the last match wins.
                if (sv.camera == sceneCamera)
                {
                    sceneView = sv;
                }
            }

            // Handlers are only registered when a Camera exists, so UnRegisterEvents is then a
            // no-op.
            RegisterEvents();
        }
    }

    void OnDisable()
    {
        UnRegisterEvents();
    }

    void RegisterEvents()
    {
        if (eventsRegistered)
        {
            return;
        }

        eventsRegistered = true;

        UnityEditorHooks._SELTALIA_OnPreSceneGUI += SELTALIA_OnPreSceneGUI;
        SceneView.onSceneGUIDelegate += SELTALIA_OnSceneGUI;
    }

    void UnRegisterEvents()
    {
        if (!eventsRegistered)
        {
            return;
        }

        eventsRegistered = false;

        UnityEditorHooks._SELTALIA_OnPreSceneGUI -= SELTALIA_OnPreSceneGUI;
        SceneView.onSceneGUIDelegate -= SELTALIA_OnSceneGUI;
    }

    // Takes object, the hook's type outside the editor; the editor's SceneView delegate accepts it too.
    void SELTALIA_OnPreSceneGUI(object sceneViewObject)
    {
        // The as-cast yields null for any argument that is not a SceneView.
        SceneView sv = sceneViewObject as SceneView;
        if (sv != sceneView)
        {
            return;
        }

        // Local copies let PreventOrthographic override the far plane without changing the stored
        // setting.
        float cameraNear = nearClipPlane;
        float cameraFar = farClipPlane;

        PreventOrthographic(ref cameraNear, ref cameraFar);

        ImproveCameraFocus();

        Camera camera = sv.camera;

        if (camera != null)
        {
            camera.nearClipPlane = cameraNear;
            camera.farClipPlane = cameraFar;
            if (fieldOfView > 0.01f)
            {
                camera.fieldOfView = fieldOfView;
            }
        }
    }

    AnimVector3 Pivot {
        get
        {
            // Each access builds a new wrapper and reads the named SceneView field by name.
            var sceneView_Internal = new InternalClass(sceneView);
            return sceneView_Internal.Get<AnimVector3>("m_Position");
        }
    }

    AnimFloat Size
    {
        get
        {
            var sceneView_Internal = new InternalClass(sceneView);
            return sceneView_Internal.Get<AnimFloat>("m_Size");
        }
    }

    Vector3 CameraTargetPosition
    {
        get
        {
            var sceneView_Internal = new InternalClass(sceneView);
            return sceneView_Internal.Get<Vector3>("cameraTargetPosition");
        }
    }

    Quaternion CameraTargetRotation
    {
        get
        {
            var sceneView_Internal = new InternalClass(sceneView);
            return sceneView_Internal.Get<Quaternion>("cameraTargetRotation");
        }
    }

    AnimBool Ortho
    {
        get
        {
            var sceneView_Internal = new InternalClass(sceneView);
            return sceneView_Internal.Get<AnimBool>("m_Ortho");
        }
    }

    internal float CameraDistance
    {
        get
        {
            return DistanceForSize(Size.target);
        }
    }

    float DistanceForSize(float size)
    {
        // Uses a fixed 90 degree angle rather than the fieldOfView field; tan(45°) is 1, so in
        // perspective size 10 gives distance 10, and in orthographic mode it gives 20.
        float fieldOfView = 90;
        var sceneCamera = GetComponent<Camera>();
        if (!sceneCamera.orthographic)
            return size / (float)Math.Tan(fieldOfView * .5 * Mathf.Deg2Rad); // FOVY
        else
            return size * 2;
    }

    float SizeForDistance(float distance)
    {
        // Inverse of DistanceForSize with the same fixed 90 degrees: distance 20 gives size 20 in
        // perspective and 10 in orthographic mode.
        float fieldOfView = 90;
        var sceneCamera = GetComponent<Camera>();
        if (!sceneCamera.orthographic)
            return distance * (float)Math.Tan(fieldOfView * .5 * Mathf.Deg2Rad); // FOVY
        else
            return distance / 2f;
    }

    void PreventOrthographic(ref float near, ref float far)
    {
        // Prevent the camera from entering orthographic mode.
        if (!Ortho.target)
        {
            return;
        }

        // m_LerpPosition is declared on the generic base BaseAnimValue<bool>, hence DeclaredOnly
        // on that type. Clamping it to 0.5 keeps the transition from passing halfway, so 0.8
        // becomes 0.5 while 0.3 is left unchanged.
        var m_LerpPosition = typeof(BaseAnimValue<bool>).GetField("m_LerpPosition", (BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance|BindingFlags.DeclaredOnly));

        double lerpod = (double)m_LerpPosition.GetValue(Ortho);
        m_LerpPosition.SetValue(Ortho, Math.Min(lerpod, 0.5));

        // Whenever orthographic mode is requested, the far plane is forced to 7000, replacing
        // farClipPlane for this pass.
        far = 7000;
    }

    void ImproveCameraFocus()
    {
        if (!sceneView.camera.orthographic)
        {
            AnimFloat size = (AnimFloat)(typeof(SceneView).GetField("m_Size", (BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance)).GetValue(sceneView));
            // While the size animates, its target is capped so it settles at 250 or less;
            // otherwise the current value is capped directly, so 400 becomes 250.
            if (size.isAnimating)
            {
                size.target = Mathf.Min(size.target, 250);
            }
            else
            {
                size.value = Mathf.Min(size.value, 250);
            }
        }
    }

    void SELTALIA_OnSceneGUI(SceneView sv)
    {
        // Filters to this component's own view and otherwise does nothing.
        if (sv != sceneView)
        {
            return;
        }
    }
}
