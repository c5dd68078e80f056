/*
 * Before each render by the camera this is attached to, including in edit mode, pushes scene-wide
 * shader globals: the noise texture, far-plane frustum and field-of-view values for the rendering
 * camera, the snow keyword and settings, and a time-driven rotation matrix with its inverse.
 */
using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// Global parameter updater.
    /// </summary>
    [ExecuteInEditMode]
    public class GlobalParameterUpdater : MonoBehaviour
    {
        /// <summary>
        /// Raises the pre render event.
        /// </summary>
        private void OnPreRender()
        {
            SetGlobalShaderParameters();
        }

        /// <summary>
        /// Sets the global shader parameters.
        /// </summary>
        private void SetGlobalShaderParameters()
        {
            VisualSceneSettings vss = Globals.VisualSceneSettings;

            Shader.SetGlobalTexture(MaterialProperties.noiseTex.name, vss.Noise2D);

            SetFrustumBottomRight();
            SetSnowParameters();

            // Real time, unaffected by time scale, drives 45 degrees per second about Y. That spin
            // then tilts the axis of the second rotation, so the final rotation keeps changing its
            // axis.
            Quaternion q1 = Quaternion.AngleAxis(Time.realtimeSinceStartup * 45, Vector3.up);
            Vector3 q2Dir = q1 * new Vector3(1, 1, 1).normalized;
            Quaternion q2 = Quaternion.AngleAxis(Time.realtimeSinceStartup * 45, q2Dir);

            Shader.SetGlobalMatrix(MaterialProperties.sphereDistortionRotation.nameId, Matrix4x4.TRS(Vector3.zero, q2, Vector3.one));
            Shader.SetGlobalMatrix(MaterialProperties.sphereDistortionRotationInv.nameId, Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(q2), Vector3.one));
           
        }

        /// <summary>
        /// Sets the frustum bottom right.
        /// </summary>
        private void SetFrustumBottomRight()
        {
            Camera cam = Camera.current;

            // Unity's fieldOfView is vertical and in degrees, so a 60 degree field gives PI/6
            // radians here.
            float fovWHalf = Mathf.PI / 360f * cam.fieldOfView; // 0.5f * fovDeg * PI / 180f

            float toRight = Mathf.Tan(fovWHalf) * cam.farClipPlane;
            float toTop = toRight * cam.aspect;

            // The fourth component is left at zero.
            Vector4 bottomRight = new Vector4(toTop, -toRight, cam.farClipPlane);

            Shader.SetGlobalVector(MaterialProperties.frustumBottomRight.nameId, bottomRight);

            float fov = cam.fieldOfView;
            float w = fov * cam.aspect;
            // For fov 60 and aspect 1.5, this is (90, 60, 1/90, 1/60).
            Vector4 cameraFov = new Vector4(w, fov, 1 / w, 1 / fov);

            Shader.SetGlobalVector(MaterialProperties.cameraFov.nameId, cameraFov);
        }

        private void SetSnowParameters()
        {
            VisualSceneSettings vss = Globals.VisualSceneSettings;

            bool isInOutside = EvilTerrain.GetClosestTerrain(GodsCamera.CurrentRenderCamera.transform.position) as OutsideTerrain != null;
            // Snow needs the setting on, a positive amount, and the render camera's closest
            // terrain being outside terrain.
            bool useSnow = vss.Snow && vss.SnowAmount > 0 && isInOutside;

            if (useSnow)
                Shader.EnableKeyword("GLOBAL_SNOW_ON");
            else if (Shader.IsKeywordEnabled("GLOBAL_SNOW_ON"))
            {
                Shader.DisableKeyword("GLOBAL_SNOW_ON");
                // This only returns when the keyword was just turned off. If snow is off and the
                // keyword was already off, the snow values below are still written.
                return;
            }

            Shader.SetGlobalVector(MaterialProperties.snowGlobal.nameId, new Vector4(vss.SnowFrequency, vss.SnowTinting, vss.SnowAmount));
            Shader.SetGlobalTexture(MaterialProperties.snowTex.nameId, vss.SnowTexture);
        }
    }
}
