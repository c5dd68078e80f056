/*
 * Each frame this component gathers visible instances from its child CheapObjectLayer components
 * and queues them with Graphics.DrawMesh. EvilUpdate refreshes the cull camera and the
 * CheapObjectEvilificator children in play mode only, then sets a global wind matrix, rebuilds two
 * draw lists and draws them. The lists are split by whether a layer has the MaterialConfig
 * feature, and only that group is drawn with a per-draw property block. Layer and evilificator
 * arrays are cached by OnLayersChanged during OnEvilEnable, so enable must run before any update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    [AddComponentMenu("Cheap Object/Renderer")]
    public class CheapObjectRenderer : EvilBehaviour, IEvilUpdate, IUpdateAlwaysEditor
    {
        const bool test_commandBuffer = false;

        /// <summary>
        /// Reused every frame: each DetermineVisibility pass clears the list and lets the layers
        /// append to it, and DrawVisibleInstances consumes it in the same frame.
        /// </summary>
        List<DrawDataNoProperties> toDrawNoProperties = new List<DrawDataNoProperties>();
        List<DrawDataWithProperties> toDrawWithProperties = new List<DrawDataWithProperties>();

        /// <summary>
        /// Cached by OnLayersChanged; layers added later are not seen until it runs again.
        /// </summary>
        CheapObjectLayer[] layersWithProperties;
        CheapObjectLayer[] layersNoProperties;
        CheapObjectEvilificator[] evilificators;

        [System.NonSerialized]
        EvilTerrain terrain;

        UnityEngine.Rendering.CommandBuffer renderCommands;
        /// <summary>
        /// Last camera from UpdateCamera. In edit mode EvilUpdate skips UpdateAlways, so this holds
        /// whatever the last UpdateAlways call set.
        /// </summary>
        FrustumCullCamera cullCamera;

        #region Debug

        /// <summary>
        /// DetermineVisibility resets these each frame; DrawCount is then raised by the draw loops
        /// of the same frame.
        /// </summary>
        public int debug_FullCount = 0;
        public int debug_LayerCount = 0;
        public int debug_ObjectCount = 0;
        public int debug_DrawCount = 0;
        public int debug_CullChecks = 0;

        #endregion

        /// <summary>
        /// The updateView result is discarded here; only UpdateAlways uses it to force an editor
        /// repaint.
        /// </summary>
        void IEvilUpdate.EvilUpdate()
        {
            if(Application.isPlaying)
            {
                bool updateView = true;
                UpdateAlways(ref updateView);
            }

            DoPreRenderUpdate ();
        }

        /// <summary>
        /// Calls GetComponent on every access, so a CheapObjectManager must sit on the same
        /// GameObject.
        /// </summary>
        CheapObjectManager Manager
        {
            get
            {
                return GetComponent<CheapObjectManager> ();
            }
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            terrain = Manager.Terrain;
            OnLayersChanged();

            sceneModDummy = gameObject.GetOrAddChild("ModDummy_Workaround");
            sceneModDummy.GetOrAddComponent<DoNothingComponent>();

            // OnEvilDisable undoes both the registration and the save hook, so a disabled renderer
            // stays out of both.
            UpdateAlwaysCaller.Register (this);
            EditorSaveEvents.OnBeforeSceneSave += ResetSceneModDummy;
        }

        protected override void OnEvilDisable()
        {
            UpdateAlwaysCaller.UnRegister (this);
            EditorSaveEvents.OnBeforeSceneSave -= ResetSceneModDummy;
            base.OnEvilDisable();
        }

        public GameObject sceneModDummy;

        /// <summary>
        /// Moving the dummy by one unit marks the scene as changed so the editor redraws the
        /// Graphics.DrawMesh output.
        /// </summary>
        private void ForceEditorSceneUpdate()
        {
            sceneModDummy.transform.position += UnityEngine.Vector3.up;
        }

        /// <summary>
        /// Runs before a scene save and zeroes only y, so the offset built up by
        /// ForceEditorSceneUpdate is not saved; after three changes y is 3, and saving sets it back
        /// to 0 while x and z stay.
        /// </summary>
        private void ResetSceneModDummy()
        {
            if(!sceneModDummy)
            {
                return;
            }

            var pos = sceneModDummy.transform.position;
            pos.y = 0;
            sceneModDummy.transform.position = pos;
        }

        public void UpdateAlways(ref bool updateView)
        {
            Profiler.BeginSample("UpdateCamera");
            bool camChanged = UpdateCamera();
            Profiler.EndSample();

            Profiler.BeginSample("UpdateEvilificators");
            bool evilChanged = UpdateEvilificators(cullCamera);
            Profiler.EndSample();

            updateView = evilChanged;
            if(!Application.isPlaying && updateView)
            {
                ForceEditorSceneUpdate();
            }
        }

        bool UpdateEvilificators(FrustumCullCamera cullCam)
        {
            bool updated = false;

            // Evilificators are updated only while the terrain closest to the camera is this
            // renderer's terrain; otherwise nothing is updated and no change is reported.
            if(EvilTerrain.GetClosestTerrain(cullCam.Position.ToUnity()) != terrain)
            {
                return false;
            }

            for(int i=0; i < evilificators.Length; i++)
            {
                // The |= operator does not short-circuit, so every evilificator updates even after
                // an earlier one reports a change.
                updated |= evilificators[i].UpdateEvilification(cullCam);
            }

            return updated;
        }

        bool UpdateCamera()
        {
            const float adjustRange = 80f;
            var currentCam = TileVisualization.GetCullCamera(adjustRange);

            // A change is any difference from the previous camera by Equals; the new camera is
            // stored either way.
            bool camChanged = !currentCam.Equals(cullCamera);
            cullCamera = currentCam;
            return camChanged;
        }

        void DoPreRenderUpdate()
        {
            Profiler.BeginSample("SetupWind");
            SetupWind();
            Profiler.EndSample();

            Profiler.BeginSample("DetermineVisibility");
            DetermineVisibility(cullCamera);
            Profiler.EndSample();

            Profiler.BeginSample("DrawVisibleInstances");
            DrawVisibleInstances();
            Profiler.EndSample();
        }

        void OnLayersChanged()
        {
            // Layers with MaterialConfig go to the property-block path; all others take the
            // cheaper call without one.
            var layers = GetComponentsInChildren<CheapObjectLayer>();
            var layersWithPropList = new List<CheapObjectLayer>();
            var layersNoPropList = new List<CheapObjectLayer>();

            for(int i = 0 ; i < layers.Length; i++)
            {
                if(layers[i].HasFeature(CheapObjectLayer.ObjectFeatures.MaterialConfig))
                {
                    layersWithPropList.Add(layers[i]);
                }
                else
                {
                    layersNoPropList.Add(layers[i]);
                }
            }

            layersWithProperties = layersWithPropList.ToArray();
            layersNoProperties = layersNoPropList.ToArray();

            evilificators = GetComponentsInChildren<CheapObjectEvilificator>();
        }

        void SetupWind()
        {
            var wind = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(Mathf.Sin(Time.realtimeSinceStartup) * 0f, Vector3.right), Vector3.one);
            Shader.SetGlobalMatrix(MaterialProperties.RF_TerrainEngineBendTree.nameId, wind);
        }

        void DetermineVisibility(FrustumCullCamera cullCamera)
        {
            debug_FullCount = 0;
            debug_LayerCount = 0;
            debug_ObjectCount = 0;
            debug_DrawCount = 0;
            debug_CullChecks = 0;

            DetermineVisibility(cullCamera, layersWithProperties, toDrawWithProperties);
            DetermineVisibility(cullCamera, layersNoProperties, toDrawNoProperties);
        }
       
        void DetermineVisibility(FrustumCullCamera cullCamera, CheapObjectLayer[] layers, List<DrawDataWithProperties> drawList)
        {
            drawList.Clear();

            for(int i=0; i < layers.Length; i++)
            {
                debug_FullCount += layers[i].ObjectCount;
                // The layer appends its visible entries to the shared list and returns how many it
                // added; layers returning 3, 0 and 5 give LayerCount 2 and ObjectCount 8.
                int count = layers[i].DetermineVisibility(cullCamera, drawList, ref debug_CullChecks);
                debug_LayerCount += count > 0 ? 1 : 0;
                debug_ObjectCount += count;
            }
        }
        
        void DetermineVisibility(FrustumCullCamera cullCamera, CheapObjectLayer[] layers, List<DrawDataNoProperties> drawList)
        {
            drawList.Clear();
            
            for(int i=0; i < layers.Length; i++)
            {
                debug_FullCount += layers[i].ObjectCount;
                int count = layers[i].DetermineVisibility(cullCamera, drawList, ref debug_CullChecks);
                debug_LayerCount += count > 0 ? 1 : 0;
                debug_ObjectCount += count;
            }
        }

        void DrawVisibleInstances()
        {
            DrawAllLayersWithProperties (toDrawWithProperties, renderCommands);
            DrawAllLayersNoProperties (toDrawNoProperties, renderCommands);
        }

        /// <summary>
        /// Graphics.DrawMesh queues a draw for the current frame only, so these loops must run
        /// every frame; a null camera renders the mesh in all cameras.
        /// </summary>
        void DrawAllLayersWithProperties(List<DrawDataWithProperties> drawList, UnityEngine.Rendering.CommandBuffer renderCommands)
        {
            for(int i=0; i < drawList.Count; i++)
            {
                var d = drawList[i];
                
                debug_DrawCount++;
                Graphics.DrawMesh(d.mesh, d.transform, d.material, d.cullLayer, null, d.subMesh, d.properties);
            }
        }
        
        void DrawAllLayersNoProperties(List<DrawDataNoProperties> drawList, UnityEngine.Rendering.CommandBuffer renderCommands)
        {
            for(int i=0; i < drawList.Count; i++)
            {
                var d = drawList[i];
                
                debug_DrawCount++;
                Graphics.DrawMesh(d.mesh, d.transform, d.material, d.cullLayer, null, d.subMesh);
            }
        }
    }
}
