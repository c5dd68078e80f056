using System;
using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// The effect that renders the "Fog of War"
    /// </summary>
    public class FogOfWarEffect : MonoBehaviour
    {
        #region Constants

        public const float FOG_OF_WAR_INTENSITY = 0.5f;

        #endregion

        private FogOfWar[] fow;
        private GodsCamera cam;

        public Shader fowShader_;
        public Shader blurShader_;

        private Material fowMaterial_;
        private Material blurMaterial_;

        public Texture2D cloudMask_;

        private void Awake()
        {
            // When fog of war is turned off in settings, the component removes itself before Start
            // or any render call.
            if (EvilSettings.DisableFogOfWar)
                Destroy(this);
        }

        protected Shader fowShader
        {
            get
            {
                if (fowShader_ == null)
                    fowShader_ = Shader.Find("Seltalia/Engine/FogOfWar/FogOfWar");
                return fowShader_;
            }
        }

        protected Shader blurShader
        {
            get
            {
                if (blurShader_ == null)
                    blurShader_ = Shader.Find("Hidden/BlurEffectConeTap");
                return blurShader_;
            }
        }

        protected Material fowMaterial
        {
            get
            {
                if (fowMaterial_ == null)
                {
                    fowMaterial_ = new Material(fowShader);
                    fowMaterial_.SetHideFlags(GoodHideFlags.DontSave);
                }
                return fowMaterial_;
            }
        }

        protected Material blurMaterial
        {
            get
            {
                if (blurMaterial_ == null)
                {
                    blurMaterial_ = new Material(blurShader);
                    blurMaterial_.SetHideFlags(GoodHideFlags.DontSave);
                }
                return blurMaterial_;
            }
        }

        protected Texture2D cloudMask
        {
            get
            {
                if (cloudMask_ == null)
                {
                    cloudMask_ = Resources.Load<Texture2D>("Textures/res_fogofwar_cloudmask");
                }
                return cloudMask_;
            }
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        private void Start()
        {
            fow = GameObject.FindObjectsOfType<FogOfWar>();
            cam = GetComponent<GodsCamera>();

            Camera camera = GetComponent<Camera>();

            // This effect will render its own uncovered areas 
            camera.cullingMask &= ~ConstantsClient.Layers.FogOfWarUncover.Mask();

            // This effect should clear the entire screen
            camera.clearFlags = CameraClearFlags.Color;
            camera.backgroundColor = Color.black;
        }

        /// <summary>
        /// Raises the render image event.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="dest">Destination.</param>
        private void OnRenderImage(RenderTexture source, RenderTexture dest)
        {
            Camera cam = GetComponent<Camera>();

            // With no fog maps in the scene, the image is passed through unchanged.
            if (fow.Length == 0)
            {
                Graphics.Blit(source, dest);
                return;
            }

            Pos centerPos = this.cam.LookAtPosition;
            int closestFow = 0;
            float closestDistanceSq = float.MaxValue;

            for (int i = 0; i < fow.Length; i++)
            {
                float distSq = Pos.DistanceSq(centerPos, fow[i].bounds.Center);

                if (distSq < closestDistanceSq)
                {
                    closestFow = i;
                    closestDistanceSq = distSq;
                }
            }

            // A fog map that was destroyed after Start still sits in the cached array and compares
            // equal to null here. In that case the image is passed through unchanged.
            if (fow[closestFow] == null)
            {
                Graphics.Blit(source, dest);
                return;
            }

            // The blur chain runs at the fog map's own resolution, not the screen's.
            RenderTexture temp = RenderTexture.GetTemporary(fow[closestFow].Texture.width, fow[closestFow].Texture.height);

            try
            {
                float offset = FOG_OF_WAR_INTENSITY;
                Graphics.BlitMultiTap(fow[closestFow].Texture, temp, blurMaterial,
                   new Vector2(-offset, -offset),
                   new Vector2(-offset, offset),
                   new Vector2(offset, offset),
                   new Vector2(offset, -offset)
                );

                // Dungeon maps get one extra blur pass and all others get six, so outdoor fog
                // edges spread much wider. Each pass widens its taps by 0.6, so the last outdoor
                // pass uses 0.5 + 6 * 0.6 = 4.1.
                int n = fow[closestFow] is FogOfWarDungeon ? 2 : 7;
                for (int i = 1; i < n; i++)
                {
                    offset = FOG_OF_WAR_INTENSITY + i * 0.6f;

                    RenderTexture temp2 = RenderTexture.GetTemporary(fow[closestFow].Texture.width, fow[closestFow].Texture.height);

                    Graphics.BlitMultiTap(temp, temp2, blurMaterial,
                       new Vector2(-offset, -offset),
                       new Vector2(-offset, offset),
                       new Vector2(offset, offset),
                       new Vector2(offset, -offset)
                    );

                    // A temporary that is still the active target is unbound before it goes back
                    // to the pool, so no later draw writes into a texture that has been handed out
                    // again.
                    if (RenderTexture.active == temp)
                        RenderTexture.active = null;
                    RenderTexture.ReleaseTemporary(temp);

                    // After the loop, temp holds the last blurred result and is the only temporary
                    // still held, so the finally block releases exactly one texture.
                    temp = temp2;
                }

                float camNear = cam.nearClipPlane;
                float camFar = cam.farClipPlane;
                float camFov = cam.fieldOfView;
                float camAspect = cam.aspect;

                Matrix4x4 frustumCorners = Matrix4x4.identity;

                float fovWHalf = camFov * 0.5f;

                Vector3 toRight = transform.right * camNear * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * camAspect;
                Vector3 toTop = transform.up * camNear * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);

                Vector3 topLeft = transform.forward * camNear - toRight + toTop;
                // Each corner ray is stretched to the far plane by scaling its near-plane length
                // by far/near. With near 0.3, far 300 and a near ray of length 0.5, camScale is
                // 500.
                float camScale = topLeft.magnitude * camFar / camNear;

                topLeft.Normalize();
                topLeft *= camScale;

                Vector3 topRight = transform.forward * camNear + toRight + toTop;
                topRight.Normalize();
                topRight *= camScale;

                Vector3 bottomRight = transform.forward * camNear + toRight - toTop;
                bottomRight.Normalize();
                bottomRight *= camScale;

                Vector3 bottomLeft = transform.forward * camNear - toRight - toTop;
                bottomLeft.Normalize();
                bottomLeft *= camScale;

                // Rows go top-left, top-right, bottom-right, bottom-left. The fog shader reads
                // them in that order, so the order must not change.
                frustumCorners.SetRow(0, topLeft);
                frustumCorners.SetRow(1, topRight);
                frustumCorners.SetRow(2, bottomRight);
                frustumCorners.SetRow(3, bottomLeft);

                fowMaterial.SetTexture(MaterialProperties.fogOfWar.nameId, temp);
                fowMaterial.SetMatrix(MaterialProperties.frustumCornersWS.nameId, frustumCorners);
                fowMaterial.SetVector(MaterialProperties.cameraWS.nameId, transform.position);

                // Packs the map's ground rectangle as (min x, min z, width, depth), so the shader
                // can map world x/z into the fog texture.
                fowMaterial.SetVector(MaterialProperties.terrain.nameId, new Vector4(
                    fow[closestFow].bounds.Min.X, fow[closestFow].bounds.Min.Z,
                    fow[closestFow].bounds.Size.X, fow[closestFow].bounds.Size.Z
                ));

                fowMaterial.SetFloat(MaterialProperties.fogOfWarIntensity.nameId, FOG_OF_WAR_INTENSITY);


                fowMaterial.SetTexture(MaterialProperties.cloudMask.nameId, cloudMask);

                // The height passed is 5 for indoor terrain and 100 for anything else.
                fowMaterial.SetFloat(MaterialProperties.maxHeight.nameId, (fow[closestFow].GetComponent<EvilTerrain>() is InsideTerrain ? 5 : 100));

                CustomGraphicsBlit(source, dest, fowMaterial, 0);

            }
            finally
            {
                // This runs even when a blit throws, so the pooled texture is never left checked
                // out.
                if (RenderTexture.active == temp)
                    RenderTexture.active = null;
                RenderTexture.ReleaseTemporary(temp);
            }

        }

        #region Utilities

        /// <summary>
        /// Uses Graphics.Blit to apply the given material, but uses the supplied destination RenderTexture.
        /// </summary>
        /// <param name="source">The RenderTexture the effect will be reading from.</param>
        /// <param name="dest">The RenderTexture the effect will be applied to.</param>
        /// <param name="material">The Material that's applied during the Graphics.Blit call</param>
        /// <param name="passNr">The passnr of the supplied material that's applied during the Graphics.Blit call</param>
        public static void CustomGraphicsBlit(RenderTexture source, RenderTexture dest, Material material, int passNr)
        {
            //Get ready to draw on the destination render texture
            RenderTexture.active = dest;

            // The screen image is bound as the main texture explicitly, since drawing with GL does
            // not assign the source the way Graphics.Blit does.
            material.SetTexture(MaterialProperties.mainTex.nameId, source);

            //Store the current matrix and reset it, we must supply our own view and projection matrices during DrawNow
            GL.PushMatrix();
            // Switches to an orthographic 0..1 space, so the quad below covers the whole target.
            GL.LoadOrtho();

            // activate the first shader pass (in this case we know it is the only pass)
            material.SetPass(passNr);

            // draw a quad over whole screen
            GL.Begin(GL.QUADS);
            // The z value of each corner tells the shader which frustumCorners row belongs to it:
            // 3 at bottom-left, 2 at bottom-right, 1 at top-right, 0 at top-left.
            GL.MultiTexCoord2(0, 0f, 0f);
            GL.Vertex3(0f, 0f, 3f);

            GL.MultiTexCoord2(0, 1f, 0f);
            GL.Vertex3(1f, 0f, 2);

            GL.MultiTexCoord2(0, 1f, 1f);
            GL.Vertex3(1f, 1f, 1f);

            GL.MultiTexCoord2(0, 0f, 1f);
            GL.Vertex3(0f, 1f, 0f);
            GL.End();

            GL.PopMatrix();
        }

        #endregion

        /// <summary>
        /// Raises the destroy event.
        /// </summary>
        void OnDestroy()
        {
            // Clears the static uncover flag, so allies stop being uncovered once this effect is
            // gone.
            FogOfWarUncoverClient.UncoverAllies = false;
        }
    }
}
