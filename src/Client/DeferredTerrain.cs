/*
 * Keeps one DeferredTerrainRenderer alive for the Camera on this object while the component is
 * enabled, and feeds it a pre-render callback each frame from OnPreCull. The renderer sits on a
 * separate temporary GameObject, which is created on enable and destroyed on disable. It is also
 * destroyed just before a scene save and rebuilt just after, through EditorSaveEvents.
 * CreateRenderer and DestroyRenderer both check the field first, so repeated calls in any order do
 * nothing extra.
 */
using System;
using UnityEngine;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class DeferredTerrain : MonoBehaviour
    {

        /// <summary>
        /// Not serialized, so after a reload the field starts null and OnEnable builds a fresh
        /// renderer.
        /// </summary>
        [NonSerialized]
        private DeferredTerrainRenderer deferredTerrainRenderer;

        void OnEnable()
        {
            CreateRenderer();

            // Subscribed here and removed in OnDisable so each enable adds exactly one pair of
            // handlers.
            EditorSaveEvents.OnBeforeSceneSave += OnBeforeSceneSave;
            EditorSaveEvents.OnAfterSceneSave += OnAfterSceneSave;
        }

        void OnDisable()
        {
            DestroyRenderer();

            EditorSaveEvents.OnBeforeSceneSave -= OnBeforeSceneSave;
            EditorSaveEvents.OnAfterSceneSave -= OnAfterSceneSave;
        }

        public void Reinit()
        {
            // A disabled component owns no renderer, so rebuilding one here would leave it alive
            // with nothing to destroy it.
            if (!this.enabled)
            {
                return;
            }

            DestroyRenderer();
            CreateRenderer();
        }

        void OnBeforeSceneSave()
        {
            if (!this.enabled)
            {
                return;
            }

            DestroyRenderer();
        }

        void OnAfterSceneSave()
        {
            if (!this.enabled)
            {
                return;
            }

            CreateRenderer();
        }

        void CreateRenderer()
        {
            if (deferredTerrainRenderer != null)
            {
                return;
            }

            // Without a Camera on this object nothing is built and the field stays null, so a
            // later call tries again.
            Camera cam = GetComponent<Camera>();
            if (cam == null)
            {
                return;
            }

            GameObject effectGO = GameObjectUtil.CreateTemp("Deferred Terrain " + cam.name);
            // Position and rotation are copied once at creation and are not kept in sync
            // afterwards.
            effectGO.transform.position = this.transform.position;
            effectGO.transform.rotation = this.transform.rotation;
            deferredTerrainRenderer = effectGO.AddComponent<DeferredTerrainRenderer>();
            deferredTerrainRenderer.Init(cam);
        }

        void DestroyRenderer()
        {
            if (deferredTerrainRenderer == null)
            {
                return;
            }

            GameObject effectGO = deferredTerrainRenderer.gameObject;
            // DestroyImmediate also works in edit mode, and the field is cleared afterwards so
            // CreateRenderer can run again.
            UnityEngine.Object.DestroyImmediate(deferredTerrainRenderer);
            UnityEngine.Object.DestroyImmediate(effectGO);
            deferredTerrainRenderer = null;
        }

        void OnPreCull()
        {
            if (deferredTerrainRenderer != null)
            {
                Camera renderCam = deferredTerrainRenderer.mainCamera;
                if (renderCam != null && renderCam.targetTexture != null)
                {
                    // Skips this frame when the camera's pixel size disagrees with its render
                    // texture, for example a 1280-wide camera writing to a 1920x1080 texture.
                    if (renderCam.pixelWidth != renderCam.targetTexture.width || renderCam.pixelHeight != renderCam.targetTexture.height)
                    {
                        return;
                    }
                }

                deferredTerrainRenderer.OnPreSceneRender();
            }
        }
    }
}
