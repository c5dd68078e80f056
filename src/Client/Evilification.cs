using Seltalia.Evil;
using Seltalia.Shared;
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

namespace Seltalia.Client
{
    public class Evilification : ScriptableObject
    {
        #region Static
        public static float METERS_PER_SECOND = 8f;
        public static float RANGE_TREES = 3f;
        public static float RANGE_OBJECTS = 4f;
        public static float RANGE_SPLATANDDETAILS = 10f;

        [System.Flags]
        public enum DetailModeEn
        {
            Splats = 1,
            Details = 4,
            Objects = 8,
        }


        public static string[] blendKeywords = new string[]
        {
            "FIRST_ONLY",
            "SECOND_ONLY",
            "BLEND"
        };
        #endregion Static

        #region Pdb
        [System.NonSerialized]
        EvilTerrain previousTerrain;
        Terrain terrain;
        OutsideTerrain outsideTerrain;
        DetailModeEn detailMode = DetailModeEn.Splats | DetailModeEn.Details | DetailModeEn.Objects;

        [System.NonSerialized]
        Color[] splatBuffer;
        [System.NonSerialized]
        FrustumCullCamera cullCamera;
        #endregion Pdb

        #region Sdb
        [System.NonSerialized]
        private TerrainSectors sectors;
        [System.NonSerialized]
        SectorBorderInfo[,] sectorInfo;

        [SerializeField]
        List<GameObject> evilObjects;
        [SerializeField]
        List<GameObject> goodObjects;
        [SerializeField]
        List<GameObject> neutralObjects;

        private struct DetailArea
        {
            public int minX;
            public int minY;
            public int maxX;
            public int maxY;

            public bool Contains(int x, int y)
            {
                return x >= minX && x <= maxX && y >= minY && y <= maxY;
            }
        }

        private class ObjectData
        {
            public Pos triggerPosition;
            public Vector3 originalPosition;
            public Quaternion originalRotation;
            public EvilificationTarget.Mode mode;
            public EvilificationTarget.Flags flags;
            public Vector3 direction;
            public Vector3 center;
            public Quaternion rotation;
            public rfSphere bounds;
            public MaterialConfig[] configs;
            public bool previousVisible;
            public bool visible;
            public float evilificationState;
            public ObjectData()
            {
            }
        }
        [System.NonSerialized]
        List<ObjectData> evilObjectsData;
        [System.NonSerialized]
        List<ObjectData> goodObjectsData;
        [System.NonSerialized]
        List<ObjectData> neutralObjectsData;


        private struct SectorBorderInfo
        {
            public float centerDistance;
            public float centerBorderDistance;
            public ClientSector neightbour;
        }
        #endregion Sdb

        bool isDirty;

        public event Action OnEvilificationDirty;

        private TerrainSectors Sectors
        {
            get { return sectors;}
        }

        public DetailModeEn DetailMode
        {
            get
            {
                return detailMode;
            }
            set
            {
                detailMode = value;
                SetDetailsVisibility(IsDetailModeSet(DetailModeEn.Details));
                SetObjectsVisibility(IsDetailModeSet(DetailModeEn.Objects));
            }
        }

        public bool IsDetailModeSet(DetailModeEn mode)
        {
            return (mode & detailMode) == mode;

        }

        void OnEnable()
        {
            Undo.undoRedoPerformed += OnUndoRedo;
        }
        void OnDisable()
        {
            Undo.undoRedoPerformed -= OnUndoRedo;
            DeInitTextureBased();
            DeInitSectors();
            DeInitTrees();
        }

        public void Init(OutsideTerrain outsideTerrain)
        {
            DeInitTextureBased();
            DeInitSectors();
            DeInitTrees();

            this.outsideTerrain = outsideTerrain;
            terrain = outsideTerrain.GetComponent<Terrain>();

            InitTextureBased();
            InitTrees();
            InitSectors();
            InitObjectEvilification();
            UpdateCamera();
        }

        #region TextureBasedEvilification
        [System.NonSerialized]
        int evilificationWidth;
        [System.NonSerialized]
        int evilificationHeight;

        [System.NonSerialized]
        byte[] evilificationData;

        void InitTextureBased()
        {
            outsideTerrain.GetMetaResolution(out evilificationWidth, out evilificationHeight);
            evilificationData = new byte[evilificationWidth * evilificationHeight];
            outsideTerrain.DetailData.BindEvilification(evilificationWidth, evilificationHeight, evilificationData);
        }
        void DeInitTextureBased()
        {
            evilificationData = null;
        }
        #endregion TextureBasedEvilification

        void InitTrees()
        {
            if (outsideTerrain == null)
                return;

            foreach (TreePrototypeData.TreeType type in Enum<TreePrototypeData.TreeType>.GetValues())
            {
                TreeList list = outsideTerrain.TreeData.GetTrees(type);
                list.OnTreesChanged += OnTreeListChanged;
            }
        }

        void DeInitTrees()
        {
            if (outsideTerrain == null)
                return;

            foreach (TreePrototypeData.TreeType type in Enum<TreePrototypeData.TreeType>.GetValues())
            {
                TreeList list = outsideTerrain.TreeData.GetTrees(type);
                list.OnTreesChanged -= OnTreeListChanged;
            }
        }

        #region Sectors
        void InitSectors()
        {

            sectors = outsideTerrain.GetComponent<TerrainSectors>();
            if (!sectors)
                return;

            sectors.OnSectorsChanged += OnSectorsChanged;
            sectors.OnSectorVisualStateChanged += OnSectorVisualStateChanged;
            CollectSectorInformation();
        }

        void DeInitSectors()
        {
            if (!sectors)
                return;

            sectors.OnSectorsChanged -= OnSectorsChanged;
            sectors.OnSectorVisualStateChanged -= OnSectorVisualStateChanged;
        }
        #endregion Sectors

        #region EvilificationObjects

        public void Editor_InitObjectEvilification()
        {
            InitObjectEvilification();
        }
        void InitObjectEvilification()
        {
            ResetEvilificationObjects(EvilTerrain.GetLayerContainer((EvilTerrain)outsideTerrain, OutsideTerrain.PaintLayer.Neutral));

            goodObjects = new List<GameObject>();
            CollectEvilificationObjects(EvilTerrain.GetLayerContainer((EvilTerrain)outsideTerrain, OutsideTerrain.PaintLayer.Good), goodObjects);
            CollectEvilificationObjects(EvilTerrain.GetLayerTreeContainer(outsideTerrain, OutsideTerrain.PaintLayer.Good), goodObjects);

            evilObjects = new List<GameObject>();
            CollectEvilificationObjects(EvilTerrain.GetLayerContainer((EvilTerrain)outsideTerrain, OutsideTerrain.PaintLayer.Evil), evilObjects);
            CollectEvilificationObjects(EvilTerrain.GetLayerTreeContainer(outsideTerrain, OutsideTerrain.PaintLayer.Evil), evilObjects);

            neutralObjects = new List<GameObject>();
            CollectEvilificationObjects(EvilTerrain.GetLayerContainer((EvilTerrain)outsideTerrain, OutsideTerrain.PaintLayer.Neutral), neutralObjects);
            CollectEvilificationObjects(EvilTerrain.GetLayerTreeContainer(outsideTerrain, OutsideTerrain.PaintLayer.Neutral), neutralObjects);

            StoreObjectData(goodObjects, ref goodObjectsData, EvilificationTarget.Mode.Move_WorldSpace, 0);
            StoreObjectData(evilObjects, ref evilObjectsData, EvilificationTarget.Mode.Move_WorldSpace, 0);
            StoreObjectData(neutralObjects, ref neutralObjectsData, EvilificationTarget.Mode.None, EvilificationTarget.Flags.SectorState);
            for (int i = 0; i < neutralObjectsData.Count; i++)
                neutralObjectsData[i].mode = EvilificationTarget.Mode.None;
        }

        void ResetEvilificationObjects(GameObject go)
        {
            if (IsUnitOfEvilification(go))
            {
                List<GameObject> list = new List<GameObject>(1);
                List<ObjectData> obj = new List<ObjectData>(1);
                list.Add(go);
                StoreObjectData(list, obj, 0, EvilificationTarget.Mode.Move_WorldSpace, 0);
                return;
            }

            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                ResetEvilificationObjects(child);
            }
        }

        void CollectEvilificationObjects(GameObject go, List<GameObject> target)
        {
            if (IsUnitOfEvilification(go))
            {
                target.Add(go);
                return;
            }

            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                CollectEvilificationObjects(child, target);
            }
        }

        bool IsUnitOfEvilification(GameObject go)
        {
#if UNITY_EDITOR
            if (PrefabUtility.FindPrefabRoot(go) != go)
                return false;

            if (PrefabUtility.GetPrefabParent(go) == null)
                return false;
#endif
            return true;
        }

        void StoreObjectData(List<GameObject> objects, ref List<ObjectData> storage,
                             EvilificationTarget.Mode defaultMode, EvilificationTarget.Flags defaultFlags)
        {
            if (storage == null)
                storage = new List<ObjectData>(objects.Count);
            else
            {
                storage.Clear();
                storage.Capacity = objects.Count;
            }

            for (int i = 0; i < objects.Count; i++)
                StoreObjectData(objects, storage, i, defaultMode, defaultFlags);
        }

        void StoreObjectData(List<GameObject> objects, List<ObjectData> storage, int i,
                             EvilificationTarget.Mode defaultMode, EvilificationTarget.Flags defaultFlags)
        {
            GameObject go = objects[i];

            ObjectData data = new ObjectData();
            data.originalPosition = go.transform.position;
            data.originalRotation = go.transform.rotation;
            data.bounds = go.GetBounds().GetSphere();
            data.triggerPosition = go.transform.position.ToPos();
            data.mode = defaultMode;
            data.flags = defaultFlags;
            data.direction = Vector3.down;
            List<MaterialConfig> matconfigs = ListPool<MaterialConfig>.Get();
            try
            {
                go.GetEnabledComponentsInChildren<MaterialConfig>(matconfigs);
                data.configs = matconfigs.ToArray();
            }
            finally
            {
                ListPool<MaterialConfig>.Free(ref matconfigs);
            }

            Vector3 axis = Vector3.right;
            float angle = 120f;
            float amount = 0f;

            EvilificationTarget et = go.GetComponent<EvilificationTarget>();
            if (et != null)
            {
                data.triggerPosition = go.transform.TransformPoint(et.triggerPosition).ToPos();
                data.mode = et.evilificationMode;
                data.flags = et.evilificationFlags;
                data.direction = et.direction;
                data.center = et.center;
                axis = et.axis;
                angle = et.angle;
                amount = et.amount;
            }

            switch (data.mode)
            {
                case EvilificationTarget.Mode.Move_ObjectSpace:
                case EvilificationTarget.Mode.Move_WorldSpace:
                    if (data.mode == EvilificationTarget.Mode.Move_ObjectSpace)
                        data.direction = go.transform.rotation * data.direction;

                    float direccionLength = amount;
                    if (direccionLength == 0)
                    {
                        direccionLength = 5f;
                        MeshFilter meshFilter = go.GetComponent<MeshFilter>();
                        if (meshFilter != null && meshFilter.sharedMesh != null)
                        {
                            Bounds b = meshFilter.sharedMesh.bounds;
                            direccionLength = b.size.y * go.transform.lossyScale.y * 1.05f;
                            direccionLength = Mathf.Max(direccionLength, 0.175f);
                        }
                    }

                    data.direction *= direccionLength;
                    break;
                case EvilificationTarget.Mode.Rotate_ObjectSpace:
                    data.center = go.transform.TransformPoint(data.center);
                    data.rotation = Quaternion.AngleAxis(angle, go.transform.TransformDirection(axis));
                    break;
            }

            // hack, objects currently may be disabled in the prefab, in that case several evilification functions
            // will not work due to inactive objects
            go.SetActive(true);

            data.evilificationState = 0;
            data.previousVisible = true;
            data.visible = false;
            SetObjectState(go, data, 1f, 0f, true);

            storage.Add(data);
        }

        bool UpdateCamera()
        {
            FrustumCullCamera oldCullCamera = cullCamera;
            cullCamera = TileVisualization.GetCullCamera(80f);
            return !cullCamera.Equals(oldCullCamera);
        }
        #endregion EvilificationObjects

        public void UpdateEvilification()
        {
            if (!Globals.Initializer.FirstInitDone())
                return;

            if (Sectors == null)
                return;

            Camera cam = GodsCamera.CurrentRenderCamera;
            if (cam == null)
                return;

            EvilTerrain closestTerrain = EvilTerrain.GetClosestTerrain(cam.transform.position);
            if (closestTerrain != outsideTerrain && previousTerrain == closestTerrain)
                return;
            previousTerrain = closestTerrain;

            bool camUpdated = UpdateCamera();

            Profiler.BeginSample("UpdateEvilification");
            if (camUpdated || isDirty)
            {
                Profiler.BeginSample("UpdateObjectEvilification");
                if(IsDetailModeSet(DetailModeEn.Objects))
                    UpdateObjectEvilification();
                Profiler.EndSample();
            }

            if (camUpdated || isDirty)
            {
                Profiler.BeginSample("UpdateDetailEvilification");
                if (IsDetailModeSet(DetailModeEn.Details))
                    UpdateDetailEvilification();
                Profiler.EndSample();
            }

            if (camUpdated || isDirty)
            {
                Profiler.BeginSample("UpdateSplatEvilification");
                UpdateSplatEvilification();
                Profiler.EndSample();
            }
            Profiler.EndSample();

            isDirty = false;
        }

        void OnSectorVisualStateChanged(ClientSector sector)
        {
            SetEvilificationDirty();
        }
        void OnTreeListChanged(TreeList treeList)
        {
            SetEvilificationDirty();
        }

        void OnUndoRedo()
        {
            SetEvilificationDirty();
        }
        void SetEvilificationDirty()
        {
            isDirty = true;
            if (OnEvilificationDirty != null)
                OnEvilificationDirty();
        }

        void UpdateSplatEvilification()
        {
            int evilificationWidth;
            int evilificationHeight;
            outsideTerrain.GetMetaResolution(out evilificationWidth, out evilificationHeight);

            UpdateTexture texture = outsideTerrain.GetMetaTexture();

            int requiredBufferSize = evilificationWidth * evilificationHeight;
            if (splatBuffer == null || splatBuffer.Length != requiredBufferSize)
                splatBuffer = new Color[evilificationWidth * evilificationHeight];

            for (int z = 0; z < evilificationHeight; ++z)
            {
                for (int x = 0; x < evilificationWidth; ++x)
                    splatBuffer[z * evilificationWidth + x] = GetMetaSample(x, z);
            }
            texture.SetTexels(0, 0, evilificationWidth, evilificationHeight, splatBuffer);
            texture.Apply();
        }

        void SetDetailsVisibility(bool state)
        {
            foreach (EvilTerrain terrain in EvilTerrain.EvilTerrains)
            {
                TerrainDetailManager detailManager = terrain.GetComponent<TerrainDetailManager>();
                if (detailManager == null)
                    continue;

                detailManager.enabled = state;
            }
        }

        private void UpdateDetailEvilification()
        {
            Camera cam = GodsCamera.CurrentRenderCamera;
            Ray[] bulbLeafs = new Ray[]
            {
                cam.ViewportPointToRay(new Vector3(0, 0, 0)),
                cam.ViewportPointToRay(new Vector3(1, 0, 0)),
                cam.ViewportPointToRay(new Vector3(1, 1, 0)),
                cam.ViewportPointToRay(new Vector3(0, 1, 0)),
            };

            bool outsideTerrain = false;

            DetailArea newArea = new DetailArea()
            {
                minX = int.MaxValue,
                minY = int.MaxValue,
                maxX = int.MinValue,
                maxY = int.MinValue,
            };

            EvilTerrain et = this.terrain.GetComponent<EvilTerrain>();
            for (int i = 0; i < 4; i++)
            {
                Vector3 worldPoint;
                if (Picking.PickDungeon(et, bulbLeafs[i], Picking.PickMode.TileTop, out worldPoint))
                {
                    int x, y;
                    WorldToDetail(worldPoint, out x, out y);
                    newArea.minX = MathEx.Min(newArea.minX, x);
                    newArea.maxX = MathEx.Max(newArea.maxX, x);
                    newArea.minY = MathEx.Min(newArea.minY, y);
                    newArea.maxY = MathEx.Max(newArea.maxY, y);
                }
                else
                    outsideTerrain = true;
            }

            if (outsideTerrain)
            {
                newArea = new DetailArea()
                {
                    minX = 0,
                    minY = 0,
                    maxX = this.outsideTerrain.DetailData.EvilificationWidth,
                    maxY = this.outsideTerrain.DetailData.EvilificationHeight
                };
            }

            newArea.minX = MathEx.Max(newArea.minX, 0);
            newArea.minY = MathEx.Max(newArea.minY, 0);
            newArea.maxX = MathEx.Min(newArea.maxX, this.outsideTerrain.DetailData.EvilificationWidth - 1);
            newArea.maxY = MathEx.Min(newArea.maxY, this.outsideTerrain.DetailData.EvilificationHeight - 1);

            UpdateDetailEvilification(newArea);
        }

        private bool WorldToDetail(Vector3 worldPoint, out int x, out int y)
        {
            Pos p = new Pos(outsideTerrain.DetailData.EvilificationWidth, outsideTerrain.DetailData.EvilificationHeight);
            Pos ret = (worldPoint.ToPos() - this.terrain.transform.position.ToPos()).
                CmpDivide(this.terrain.terrainData.size.ToPos()).
                CmpMultiply(p);
            x = MathEx.RoundToInt(ret.X);
            y = MathEx.RoundToInt(ret.Z);
            return true;
        }

        private void UpdateDetailEvilification(DetailArea newArea)
        {
            DetailData detailData = this.outsideTerrain.DetailData;

            Pos detailToWorld = this.terrain.terrainData.size.ToPos().CmpDivide(new Pos(evilificationWidth, evilificationHeight));
            Pos offset = this.terrain.transform.position.ToPos() + new Pos(0.5f, 0.5f);
            for (int y = newArea.minY; y <= newArea.maxY; y++)
            {
                for (int x = newArea.minX; x <= newArea.maxX; x++)
                {
  					Pos detailPoint = new Pos(x, y);
                    Pos worldPoint = offset + detailPoint.CmpMultiply(detailToWorld);

                    float evilness = GetEvilness(worldPoint);

                    this.evilificationData[y * evilificationWidth + x] = (byte)(evilness * 255.99f);
                }
            }
        }

        UnityEngine.Color GetMetaSample(int x, int y)
        {
            float evil = ((float)evilificationData[y * evilificationWidth + x] / 255);
            return new Color(1, 1 - evil, evil, 1);
        }

        void SetObjectsVisibility(bool state)
        {
            SetObjectsVisibility(state, goodObjects, goodObjectsData);
            SetObjectsVisibility(state, evilObjects, evilObjectsData);
            SetObjectsVisibility(state, neutralObjects, neutralObjectsData);
        }

        int lastObjectIndex;
        void SetObjectsVisibility(bool state, List<GameObject> objects, List<ObjectData> allObjectData)
        {
            if (state)
                return;

            SetObjectsVisibility(0, objects, allObjectData);
        }
        void SetObjectsVisibility(int start, List<GameObject> objects, List<ObjectData> allObjectData)
        {
            try
            {
                for (int i = start; i < objects.Count; i++)
                {
                    lastObjectIndex = i;
                    GameObject go = objects[i];
                    ObjectData objectData = allObjectData[i];
                    SetObjectState(go, objectData, 0, 0, true);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e.ModifyMessage("Evilification object was probably deleted. Removing object from list. Object shouldn't be in evilification layer."), objects[lastObjectIndex]);
                objects.RemoveAtUnsorted(lastObjectIndex);
                allObjectData.RemoveAtUnsorted(lastObjectIndex);
                SetObjectsVisibility(lastObjectIndex, objects, allObjectData);
            }
        }


        void UpdateObjectEvilification()
        {
            UpdateObjectEvilification(cullCamera);
        }

        void UpdateObjectEvilification(FrustumCullCamera cullCam)
        {
            UpdateObjectEvilification(cullCam, goodObjects, goodObjectsData, OutsideTerrain.PaintLayer.Good);
            UpdateObjectEvilification(cullCam, evilObjects, evilObjectsData, OutsideTerrain.PaintLayer.Evil);
            UpdateObjectEvilification(cullCam, neutralObjects, neutralObjectsData, OutsideTerrain.PaintLayer.Good);
        }

        void UpdateObjectEvilification(FrustumCullCamera cullCam, List<GameObject> objects, List<ObjectData> allObjectData, OutsideTerrain.PaintLayer layer)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                UpdateObjectEvilification(cullCam, objects[i], allObjectData[i], layer);
            }
        }

        void UpdateObjectEvilification(FrustumCullCamera cullCam, GameObject go, ObjectData objectData, OutsideTerrain.PaintLayer layer)
        {
            if (!go)
                return;

            if (objectData.evilificationState >= 1f || objectData.evilificationState <= 0f)
            {
                if (objectData.originalPosition != go.transform.position || objectData.originalRotation != go.transform.rotation)
                {
                    objectData.originalPosition = go.transform.position;
                    objectData.originalRotation = go.transform.rotation;
                    objectData.bounds = go.GetBounds().GetSphere();
                }
            }

            objectData.previousVisible = objectData.visible;
            objectData.visible = cullCam.IsSphereVisible(objectData.bounds);
            if (!objectData.visible)
            {
                SetObjectState(go, objectData, 0, 0, true);
                return;
            }

            float localWeight;
            float globalWeight;
            EvalLayerWeightAt(objectData.triggerPosition, RANGE_OBJECTS, layer, out localWeight, out globalWeight);
            SetObjectState(go, objectData, localWeight, globalWeight, layer == OutsideTerrain.PaintLayer.Evil);
        }

        void SetObjectState(GameObject go, ObjectData objectData, float localState, float globalState, bool isEvil)
        {
            float localGlobalState = ((objectData.flags & EvilificationTarget.Flags.SectorState) == EvilificationTarget.Flags.SectorState) ? globalState : localState;
            if (objectData.visible && objectData.configs != null)
            {
                float blend = isEvil ? localGlobalState : 1 - localGlobalState;
                for (int i = 0; i < objectData.configs.Length; i++)
                {
                    MaterialConfig mc = objectData.configs[i];
                    if (mc.MyMaterialPropertyBlock == null)
                        continue;

                    if (blend <= 0)
                        mc.RemoveKeywordGroup(blendKeywords);
                    else if (blend >= 1)
                        mc.SetKeywordGroup(blendKeywords, 1);
                    else
                    {
                        mc.SetKeywordGroup(blendKeywords, 2);
                        mc.SetFloat(MaterialProperties.blend, blend);
                    }
                }
            }

            if (objectData.mode == EvilificationTarget.Mode.None)
            {
                if(objectData.visible != objectData.previousVisible)
                    SetGameObjectState(go, objectData.visible);

                return;
            }

            float previousState = objectData.evilificationState;
            float state = localGlobalState;
			objectData.evilificationState = state;
            if (previousState == state)
                return;

            if (previousState <= 0)
                SetGameObjectState(go, true);
            else if (state <= 0)
                SetGameObjectState(go, false);

            if (state > 0)
            {
                float effectiveState = 1 - state;
                switch (objectData.mode)
                {
                    case EvilificationTarget.Mode.Move_ObjectSpace:
                    case EvilificationTarget.Mode.Move_WorldSpace:
                        {
                            go.transform.position = objectData.originalPosition + objectData.direction * effectiveState;
                            break;
                        }
                    case EvilificationTarget.Mode.Rotate_ObjectSpace:
                        {
                            Quaternion totalRotation = Quaternion.Lerp(Quaternion.identity, objectData.rotation, effectiveState);
                            go.transform.position = objectData.center + totalRotation * (objectData.originalPosition - objectData.center);
                            go.transform.rotation = totalRotation * objectData.originalRotation;
                            break;
                        }
                }
            }
            else
            {
                go.transform.position = objectData.originalPosition;
                go.transform.rotation = objectData.originalRotation;
            }
        }

        void SetGameObjectState(GameObject go, bool state)
        {
            List<Component> childComponents = ListPool<Component>.Get();
            try
            {
                LoggingBase<UnityEngine.Object>.Assert(go, go != null, "Evilifcation-Object was deleted. Maybe a server object in the evilifaction hierarchy?");
                go.GetComponentsInChildren<Component>(true, childComponents);
                for (int i = 0; i < childComponents.Count; i++)
                {
                    Component component = childComponents[i];
                    if (component == null)
                        Debug.LogError("Evilification Object was modified during deactivation", go);
                    else
                    {
                        if (component is Transform)
                            continue;
                        else if (component is Renderer)
                            ((Renderer)component).enabled = state;
                        else if (component is Animation)
                            ((Animation)component).enabled = state;
                        else if (component is Light)
                            ((Light)component).enabled = state;
                        else if (component is RandomStart)
                            ((RandomStart)component).enabled = state;
                        else if (component is ParticleSystem)
                        {
                            ParticleSystem ps = (ParticleSystem)component;
                            if (state)
                                ps.Play(false);
                            else
                                ps.Pause(false);
                        }
                    }
                }
            }
            finally
            {
                ListPool<Component>.Free(ref childComponents);
            }
        }

        public float EvalTreeAt(Pos position, OutsideTerrain.PaintLayer paintLayer)
        {
            float localWeight;
            float globalWeight;
            EvalLayerWeightAt(position, RANGE_TREES, paintLayer, out localWeight, out globalWeight);
            return localWeight;
        }

        public void EvalLayerWeightAt(Pos position, float range, OutsideTerrain.PaintLayer layer, out float localLayerWeight, out float globalLayerWeight)
        {
            ClientSector sector = sectors.FindSectorContaining(position);
            if (sector == null)
            {
                localLayerWeight = globalLayerWeight = 0;
                return;
            }

            EvalLayerWeightAt(position, sector, range, layer, out localLayerWeight, out globalLayerWeight);
        }

        public void EvalLayerWeightAt(Pos position, ClientSector sector, float range, OutsideTerrain.PaintLayer layer, out float localLayerWeight, out float globalLayerWeight)
        {
            if (sector.VisualState <= 0)
            {
                localLayerWeight = globalLayerWeight = sector.PreviousType != layer ? 0 : 1;
                return;
            }

            if (sector.VisualState >= 1)
            {
                localLayerWeight = globalLayerWeight = sector.CurrentType != layer ? 0 : 1;
                return;
            }

            globalLayerWeight = sector.CurrentType != layer ? (1 - sector.VisualState) : sector.VisualState;
            Pos center = sector.evilificationCenter;
            float maxWorldDistance = (position - center).Length;
            float sampleDist = maxWorldDistance - sector.maxCenterBorderDistance * sector.VisualState;

            float weight = Mathf.Clamp(sampleDist / range, -1f, 1f);
            if (weight <= 0)
                localLayerWeight = (layer != sector.CurrentType) ? 0 : -weight; //object belongs to other side
            else
                localLayerWeight = (layer != sector.PreviousType) ? 0 : weight; //object belongs to other side
        }
        void OnSectorsChanged()
        {
            CollectSectorInformation();
        }

        void CollectSectorInformation()
        {
            int sectorCount = Sectors.Count;
            foreach (ClientSector sector in Sectors)
            {
                sector.maxCenterBorderDistance = 0;
                sector.evilificationCenter = sector.center;
            }
            foreach (EvilificationCenter center in FindObjectsOfType(typeof(EvilificationCenter)))
            {
                ClientSector sector = this.Sectors.FindSectorContaining(center.transform.position.ToPos());
                if (sector != null)
                    sector.evilificationCenter = center.transform.position.ToPos();
            }

            int width;
            int height;
            outsideTerrain.GetMetaResolution(out width, out height);

            if (sectorInfo == null || sectorInfo.GetLength(0) != width || sectorInfo.GetLength(1) != height)
                sectorInfo = new SectorBorderInfo[width, height];

            for (int z = 0; z < height; ++z)
            {
                for (int x = 0; x < width; ++x)
                    GetSampleBorderDistance(x, z, out sectorInfo[x, z]);
            }
        }

        void GetSampleBorderDistance(int x, int z, out SectorBorderInfo borderInfo)
        {
            borderInfo.centerDistance = 0;
            borderInfo.centerBorderDistance = 1;
            borderInfo.neightbour = null;

            const float long3x3 = 3;
            float sampleToWorld = long3x3 / outsideTerrain.GetMetaPixelsPerTile();
            Pos worldPos = terrain.transform.position.ToPos() + new Pos(x + 0.5f, z + 0.5f) * sampleToWorld;

            ClientSector sector = Sectors.FindSectorContaining(worldPos);
            if (sector == null)
                return;

            float sectorEvilification = sector.VisualState;
            Pos center = sector.evilificationCenter;
            Pos delta = worldPos - center;
            float sampleCenterDistance = delta.Length;

            Pos direction;
            if (sampleCenterDistance > 0.01f)
                direction = delta / sampleCenterDistance;
            else
                direction = new Pos(1, 0);
            Pos borderPosition = GetBorderPosition(worldPos, direction);

            float borderCenterDistance = (borderPosition - center).Length;
            borderInfo.centerDistance = sampleCenterDistance;
            borderInfo.centerBorderDistance = borderCenterDistance;
            borderInfo.neightbour = Sectors.FindSectorContaining(borderPosition);
            sector.maxCenterBorderDistance = Mathf.Max(sector.maxCenterBorderDistance, borderCenterDistance);
        }

        Pos GetBorderPosition(Pos position, Pos direction)
        {
            Pos step = direction * System.Math.Max(Mathf.Abs(direction.X), Mathf.Abs(direction.Z)) / (3f / outsideTerrain.GetMetaPixelsPerTile());
            ClientSector sector = Sectors.FindSectorContaining(position);
            Pos borderPos = position;
            do
            {
                borderPos += step;
                if (!IsOnTerrain(borderPos))
                    return borderPos;
            } while (Sectors.FindSectorContaining(borderPos) == sector);
            return borderPos;
        }

        float GetEvilness(Pos sampleWorldPos)
        {
            ClientSector sector = Sectors.FindSectorContaining(sampleWorldPos);
            if (sector == null)
                return 0;

            OutsideTerrain.PaintLayer previousType = sector.PreviousType;
            OutsideTerrain.PaintLayer currentType = sector.CurrentType;
            if (previousType == currentType)
                return currentType == OutsideTerrain.PaintLayer.Good ? 0 : 1;

            int width;
            int height;
            outsideTerrain.GetMetaResolution(out width, out height);
            float scale = outsideTerrain.GetMetaPixelsPerTile() / 3;
            Pos localTexPosition = (sampleWorldPos - terrain.transform.position.ToPos()) * scale;
            int x = MathEx.Clamp((int)localTexPosition.X, 0, width - 1);
            int z = MathEx.Clamp((int)localTexPosition.Z, 0, height - 1);

            float mapEvilnessWeight = sector.VisualState;
            float maxCenterBorderDistance = sector.maxCenterBorderDistance;
            float sampleCenterDistance = sectorInfo[x, z].centerDistance;
            float sampleCenterBorderDistance = sectorInfo[x, z].centerBorderDistance;
            OutsideTerrain.PaintLayer neightbourType;
            if (sectorInfo[x, z].neightbour != null)
                neightbourType = sectorInfo[x, z].neightbour.CurrentType;
            else
                neightbourType = currentType;
            float minWorldDistance = Mathf.Min(maxCenterBorderDistance * mapEvilnessWeight, sampleCenterBorderDistance);

            sampleCenterDistance *= (sampleCenterBorderDistance - RANGE_SPLATANDDETAILS) / sampleCenterBorderDistance;
            sampleCenterDistance += RANGE_SPLATANDDETAILS;
            float dist = sampleCenterDistance - minWorldDistance;
            float evilness = Mathf.Clamp01(dist / RANGE_SPLATANDDETAILS);

            return currentType == OutsideTerrain.PaintLayer.Good ? evilness : 1 - evilness;
        }

        bool IsOnTerrain(Pos position)
        {
            Vector3 terrainPosition = terrain.GetPosition();
            position = new Pos(position.X - terrainPosition.x, position.Z - terrainPosition.z);
            if (position.X < 0 || position.Z < 0)
                return false;

            Vector3 size = terrain.terrainData.size;
            if (position.X > size.x || position.Z > size.z)
                return false;

            return true;
        }


    }
}
