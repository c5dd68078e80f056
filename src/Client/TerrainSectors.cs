/*
 * Keeps the serialized list of ClientSector polygons for one terrain, registers the component in
 * Globals.AllTerrainSectors while it is enabled, and answers point and id queries across every
 * registered instance. Sectors that enter through Add, the indexer or Init get this component as
 * their parent and have OwnerChanged hooked to OnSectorOwnerChanged, which forwards to
 * OnOwnerChanged subscribers. Replacing a sector through the indexer, or ending a mass edit, runs
 * SectorsChanged: it repairs ids, warns about duplicate ids, rebuilds the SectorLookup and raises
 * OnSectorsChanged. In play mode, Awake builds one debug mesh object per sector, and each object's
 * renderer and collider follow whether the sector's owner is friendly to the local player. Update
 * advances sectors that are animating.
 */
namespace Seltalia.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Seltalia.Shared;
    using Seltalia.Evil;

    using UnityEngine;


    // this will be attached to a game object, so the sectors can
    // be named nicely, and referenced by name in the c# code.
    public class TerrainSectors : MonoBehaviour, IEnumerable, IEnumerable<ClientSector>
    {
        /// <summary>
        /// The only storage of sectors, and its order matters: the debug object at child index k of
        /// meshContainer belongs to sectorList[k], and ChangeOwner and CreateFowMesh address
        /// sectors by index into this list.
        /// </summary>
        [SerializeField]
        private List<ClientSector> sectorList = new List<ClientSector>();

        #region events
        [NonSerialized]
        private Sector.OwnerChangedEventHandler onOwnerChangedEventHandler;
        /// <summary>
        /// Fires only for sectors hooked through Add, the indexer setter or Init, because only
        /// those paths subscribe OnSectorOwnerChanged.
        /// </summary>
        public event Sector.OwnerChangedEventHandler OnOwnerChanged
        {
            add { onOwnerChangedEventHandler += value; }
            remove { onOwnerChangedEventHandler -= value; }
        }

        [NonSerialized]
        private Action onSectorsChangedEventHandler;
        /// <summary>
        /// Raised as the last step of SectorsChanged, so it does not fire while a mass edit is
        /// active.
        /// </summary>
        public event Action OnSectorsChanged
        {
            add { onSectorsChangedEventHandler += value; }
            remove { onSectorsChangedEventHandler -= value; }
        }

        [NonSerialized]
        private Action<ClientSector> onSectorVisualStateChangedEventHandler;
        /// <summary>
        /// Raised once per animating sector on each UpdateVisualSectorStates call, after that
        /// sector's UpdateVisualState has run.
        /// </summary>
        public event Action<ClientSector> OnSectorVisualStateChanged
        {
            add { onSectorVisualStateChangedEventHandler += value; }
            remove { onSectorVisualStateChangedEventHandler -= value; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region fields
        const string DEBUG_GEOMETRY = "FowSector";

        /// <summary>
        /// Built by RecomputeLookup and never serialized. It stays null when there is no Terrain
        /// component, and FindSectorContaining uses that to fall back to a linear search.
        /// </summary>
        [NonSerialized]
        Seltalia.Evil.SectorLookup sectorLookup;

        /// <summary>
        /// When false, FindSectorContaining always uses SLOW_FindSectorContaining.
        /// FindSectorContaining also sets this to false for good once a lookup cannot be built.
        /// </summary>
        [SerializeField]
        bool useLookup = true;

        /// <summary>
        /// Passed as the depth argument of each new SectorLookup.
        /// </summary>
        [SerializeField]
        int lookupDepth = 7;
        #endregion

        /// <summary>
        /// Temporary parent of the debug sector objects, created only in play mode by Awake. Start,
        /// UpdateFow and OnDestroy do nothing with children while it is null.
        /// </summary>
        [NonSerialized]
        GameObject meshContainer;

        /// <summary>
        /// While true, SectorsChanged returns at once. BeginEdit sets it and EndEdit clears it,
        /// then runs SectorsChanged a single time.
        /// </summary>
        [NonSerialized]
        bool massEdit;

        // the mass edit is needed so for example we can set all poly to negative values
        // without the sector list constantly updating the ids, which will not work after
        // having finished adding all sectors.


        #region properties
        public Seltalia.Evil.SectorLookup GetSectorLookup()
        {
            // Null until RecomputeLookup has succeeded, and it stays null on objects without a
            // Terrain component.
            return sectorLookup;
        }

        public int Count
        {
            get
            {
                return sectorList.Count;
            }
        }

        public ClientSector this[int i]
        {
            get
            {
                return sectorList[i];
            }
            // Moves the parent link and the OwnerChanged subscription from the old sector to the
            // new one, so each listed sector is hooked once, and then reruns SectorsChanged.
            // Assigning the instance already stored returns without any recompute or event.
            set
            {
                if (sectorList[i] == value)
                {
                    return; // do not notify
                }

                if (sectorList[i] != null)
                {
                    sectorList[i].SetParentSectorList(null);
                    sectorList[i].OwnerChanged -= OnSectorOwnerChanged;
                }

                if (value != null)
                {
                    value.SetParentSectorList(this);
                    value.OwnerChanged += OnSectorOwnerChanged;
                }

                sectorList[i] = value;
                SectorsChanged();
            }
        }
        #endregion


        #region unity lifecycle
        void OnEnable()
        {
            // Registration lets the static GetSector overloads search this instance. The assert
            // catches a second registration of the same component.
            LoggingBase<UnityEngine.Object>.Assert(!Globals.AllTerrainSectors.Contains(this));
            Globals.AllTerrainSectors.Add(this);
        }

        void OnDisable()
        {
            // During shutdown Globals may already be gone, and deregistration is then skipped.
            if (Globals.HasInstance())
            {
                LoggingBase<UnityEngine.Object>.Assert(Globals.AllTerrainSectors.Contains(this));
                Globals.AllTerrainSectors.Remove(this);
            }
        }

        void Awake()
        {
            // Init runs first so sectorList is filled, with four default quads if it was empty,
            // before the debug meshes are built from it.
            Init();

            // == Debug Geometry == 
            if (Application.isPlaying)
            {
                // Start, UpdateFow and OnDestroy later read the per-sector objects back as
                // children of this container by index, so child k must correspond to
                // sectorList[k].
                meshContainer = GameObjectUtil.CreateTemp("FowSector " + GetInstanceID());

                for (int k = 0; k < sectorList.Count; k++)
                {
                    // UpdateFow is subscribed only here, in play mode. OnDestroy unsubscribes it,
                    // and sectors added later through Add or the indexer never get it.
                    sectorList[k].OwnerChanged += UpdateFow;

                    Polygon pol = sectorList[k].sector;
                    GameObject fowSector = new GameObject("Sector " + k);
                    fowSector.MakeTemp("FowSector " + GetInstanceID());
                    fowSector.layer = LayerMask.NameToLayer("Sector");
                    var mr = fowSector.AddComponent<MeshRenderer>();
                    mr.castShadows = false;
                    mr.receiveShadows = false;
                    mr.material.shader = Shader.Find("Seltalia/Engine/Unlit/ColorRGB");
                    mr.material.color = Color.white;
                    // Moves the object 60 units down, while its vertices come from ToVector3Zero.
                    mr.transform.position -= Vector3.up * 60.0f;
                    // The renderer and the collider are enabled only when the owner is friendly to
                    // the local player. Start and UpdateFow apply the same rule.
                    mr.enabled = OwnerClient.AreFriends(sectorList[k].owner, OwnerClient.Myself);

                    var vArrayPos = pol.GetVertexArray();
                    var vArray = new Vector3[vArrayPos.Length];
                    for (int j = 0; j < vArrayPos.Length; ++j)
                        vArray[j] = vArrayPos[j].ToVector3Zero();

                    var mesh = new Mesh();
                    mesh.vertices = vArray;

                    int[] tris;
                    // The triangle indices refer to positions in GetVertexArray, so vArray must
                    // keep that same order.
                    pol.Triangulate(out tris);
                    mesh.triangles = tris;

                    var mf = fowSector.AddComponent<MeshFilter>();
                    mf.sharedMesh = mesh;
                    var mc = fowSector.AddComponent<MeshCollider>();
                    mc.enabled = OwnerClient.AreFriends(sectorList[k].owner, OwnerClient.Myself);
                    var fc = fowSector.AddComponent<FogOfWarMine>();
                }
            }
        }

        void Start()
        {
            // No debug objects exist outside play mode, so there is nothing to refresh.
            if (meshContainer == null)
                return;

            // Repeats the friendliness test from Awake for each debug object, addressed by child
            // index.
            for (int k = 0; k < sectorList.Count; k++)
            {
                var fowSector = meshContainer.transform.GetChild(k);
                fowSector.GetComponent<Renderer>().enabled = OwnerClient.AreFriends(sectorList[k].owner, OwnerClient.Myself);
                fowSector.GetComponent<Collider>().enabled = OwnerClient.AreFriends(sectorList[k].owner, OwnerClient.Myself);
            }
        }

        #region RPCs
        /// <summary>
        /// The sector argument is an index into sectorList, not a sector id. An index outside the
        /// list throws.
        /// </summary>
        [Seltalia.Shared.RPCTargetAttribute]
        public void ChangeOwner(int sector, OwnerEn newOwner)
        {
            sectorList[sector].Owner = newOwner;
        }
        #endregion

        /// <summary>
        /// Scans every registered instance, then every sector in it, and returns the first sector
        /// whose id matches. With duplicate ids, the earlier registration wins. Returns null when
        /// nothing matches or Globals has no instance.
        /// </summary>
        public static ClientSector GetSector(int id)
        {
            if (!Globals.HasInstance())
                return null;

            for (int k = 0; k < Globals.AllTerrainSectors.Count; k++)
                for (int s = 0; s < Globals.AllTerrainSectors[k].Count; s++)
                {
                    ClientSector sector = Globals.AllTerrainSectors[k][s];
                    if (sector.id == id)
                        return sector;
                }
            return null;
        }

        /// <summary>
        /// Gets the sector which contains the given point.
        /// If not found asserts.
        /// </summary>
        public static ClientSector GetSector(Pos point, UnityEngine.Object errorContext = null, bool assertOnOutside = true)
        {
            // Every registered instance needs an EvilTerrain component, because its ContainsPos is
            // called without a null check. Terrains whose bounds exclude the point are skipped,
            // and inside a terrain the first sector whose IsPointInside is true wins. Null is
            // returned whenever nothing matches, and the error is logged only when assertOnOutside
            // is set.
            if (!Globals.HasInstance())
                return null;

            for (int k = 0; k < Globals.AllTerrainSectors.Count; k++)
            {
                if (!Globals.AllTerrainSectors[k].GetComponent<EvilTerrain>().ContainsPos(point))
                {
                    continue;
                }
                for (int s = 0; s < Globals.AllTerrainSectors[k].sectorList.Count; s++)
                    if (Globals.AllTerrainSectors[k].sectorList[s].IsPointInside(point))
                    {
                        return Globals.AllTerrainSectors[k].sectorList[s];
                    }
            }
            if (assertOnOutside)
            {
                LoggingBase<UnityEngine.Object>.Error(errorContext, "Point {0} is not within a sector!", point);
            }
            return null;
        }
        #region FoW
        private void UpdateFow(Sector sector, OwnerEn newOwner)
        {
            if (meshContainer != null)
            {
                // Finds the debug object by the sector's position in sectorList, which works only
                // while child order and list order still match.
                var index = this.sectorList.IndexOf((ClientSector)sector);
                var fowSector = meshContainer.transform.GetChild(index);
                fowSector.GetComponent<Renderer>().enabled = OwnerClient.AreFriends(newOwner, OwnerClient.Myself);
                fowSector.GetComponent<Collider>().enabled = OwnerClient.AreFriends(newOwner, OwnerClient.Myself);
            }
        }

        void OnDestroy()
        {
            // UpdateFow is unhooked first, so a later owner change cannot reach destroyed objects.
            for (int i = 0; i < this.sectorList.Count; ++i)
            {
                this.sectorList[i].OwnerChanged -= UpdateFow;
            }

            if (meshContainer == null)
                return;
            // Collect all mesh objects.
            for (int k = meshContainer.transform.childCount - 1; k >= 0; k--)
            {
                var fowSector = meshContainer.transform.GetChild(k).gameObject;
                var mf = fowSector.GetComponent<MeshFilter>();
                if (mf != null)
                {
                    var mesh = mf.sharedMesh;
                    if (mesh != null)
                        GameObject.DestroyImmediate(mesh);
                }
                GameObject.DestroyImmediate(fowSector);
            }
            GameObject.DestroyImmediate(meshContainer);
        }
        #endregion
        #endregion

        #region overrides
        public IEnumerator<ClientSector> GetEnumerator()
        {
            // Iterates the live list, so adding or removing sectors during a foreach over this
            // component throws.
            return sectorList.GetEnumerator();
        }

        #region event handlers - may be called from async thread
        /// <summary>
        /// Forwards on the calling thread without switching threads, so OnOwnerChanged subscribers
        /// must cope with the thread that raised OwnerChanged.
        /// </summary>
        void OnSectorOwnerChanged(Sector sector, OwnerEn newOwner)
        {
            // Notify unsynchronized code that will update sector graphs and such.
            if (onOwnerChangedEventHandler != null)
            {
                onOwnerChangedEventHandler(sector, newOwner);
            }
        }

        /// <summary>
        /// Advances visual sector states only while playing.
        /// </summary>
        public void Update()
        {
            if (Application.isPlaying)
            {
                UpdateVisualSectorStates();
            }
        }

        public bool UpdateVisualSectorStates()
        {
            // Returns true if at least one sector was animating on this call. Sectors that are not
            // animating are skipped and raise no event.
            bool anyActive = false;
            foreach (var sector in this)
            {
                if (!sector.IsAnimating)
                    continue;

                anyActive = true;
                sector.UpdateVisualState();
                if (onSectorVisualStateChangedEventHandler != null)
                {
                    onSectorVisualStateChangedEventHandler(sector);
                }
            }
            return anyActive;
        }

        public bool AnyAnimating()
        {
            // Makes the same test as UpdateVisualSectorStates but does not advance any state.
            foreach (var sector in this)
            {
                if (sector.IsAnimating)
                    return true;
            }
            return false;
        }
        #endregion

        public void Add(ClientSector sector)
        {
            // Add does not run SectorsChanged, so ids and the lookup are left as they were; wrap
            // bulk additions in BeginEdit/EndEdit to refresh them once. Adding the same sector
            // twice lists it twice and subscribes it twice.
            sector.SetParentSectorList(this);
            sectorList.Add(sector);
            sector.OwnerChanged += OnSectorOwnerChanged;
        }

        public void Remove(ClientSector sector)
        {
            // Unhooks the sector even if it was not in the list, and does not run SectorsChanged.
            sector.SetParentSectorList(null);
            sectorList.Remove(sector);
            sector.OwnerChanged -= OnSectorOwnerChanged;
        }
        #endregion

        #region editor helpers
        void SectorsChanged()
        {
            if (massEdit)
                return;

            // Unique ids are repaired first, then negative ids, and duplicate ids are only
            // reported afterwards. The lookup is rebuilt before the event, so subscribers see
            // repaired ids and a current lookup.
            FillUniqueSectorIds();
            FillInvalidSectorIds();
            NotifyDuplicatedSectorIds();
            RecomputeLookup();


            if (onSectorsChangedEventHandler != null)
            {
                onSectorsChangedEventHandler();
            }
        }

        /// <summary>
        /// invalid negative ids get auto filled to make them unique.
        /// </summary>
        void FillInvalidSectorIds()
        {
            // Automatic ids start above both 10000 and the current maximum. Example: ids {3, -1,
            // 12000, -5} give highest 12000, so -1 becomes 12001 and -5 becomes 12002. Duplicates
            // that are not negative are left unchanged.
            int highest = 10000;
            for (int i = 0; i < sectorList.Count; ++i)
            {
                highest = Math.Max(sectorList[i].id, highest);
            }

            for (int i = 0; i < sectorList.Count; ++i)
            {
                if (sectorList[i].id < 0)
                    sectorList[i].id = ++highest;
            }
        }

        void FillUniqueSectorIds()
        {
            var usedIds = new HashSet<int>();

            // Keeps the first use of each id that is not negative and renumbers later repeats and
            // negative ids above the maximum. Example: {2, 2, -1} gives highest 2; the first 2
            // stays, the second becomes 3 and -1 becomes 4.
            int highest = 1;
            for (int i = 0; i < sectorList.Count; ++i)
            {
                highest = Math.Max(sectorList[i].uniqueId, highest);
            }

            for (int i = 0; i < sectorList.Count; ++i)
            {
                if (sectorList[i].uniqueId < 0 || !usedIds.Add(sectorList[i].uniqueId))
                {
                    sectorList[i].uniqueId = ++highest;
                    usedIds.Add(sectorList[i].uniqueId);
                }
            }
        }

        void NotifyDuplicatedSectorIds()
        {
            // Compares each pair once and only logs a warning; ids are never changed here.
            for (int i = 0; i < sectorList.Count; ++i)
            {
                int id = sectorList[i].id;
                for (int j = i + 1; j < sectorList.Count; ++j)
                {
                    if (sectorList[j].id == id)
                        LoggingBase<UnityEngine.Object>.Warn(this, string.Format("Sector id used multiple times {0}: {1} - {2}", id, sectorList[i].name, sectorList[j].name));
                }
            }
        }
        #endregion

        #region editor interop
        public List<Polygon> GetPolygonsCopy()
        {
            // Each Get...Copy method builds a new list in sectorList order, so index i in every
            // returned list refers to the same sector.
            var res = new List<Polygon>();
            for (int i = 0; i < sectorList.Count; ++i)
            {
                res.Add(sectorList[i].sector);
            }
            return res;
        }

        public List<string> GetNamesCopy()
        {
            var res = new List<string>();
            for (int i = 0; i < sectorList.Count; ++i)
            {
                res.Add(sectorList[i].name);
            }
            return res;
        }

        public List<OwnerEn> GetOwnersCopy()
        {
            var res = new List<OwnerEn>();
            for (int i = 0; i < sectorList.Count; ++i)
            {
                res.Add(sectorList[i].owner);
            }
            return res;
        }

        public List<int> GetIdsCopy()
        {
            var res = new List<int>();
            for (int i = 0; i < sectorList.Count; ++i)
            {
                res.Add(sectorList[i].id);
            }
            return res;
        }

        public List<int> GetUniqueIdsCopy()
        {
            var res = new List<int>();
            for (int i = 0; i < sectorList.Count; ++i)
            {
                res.Add(sectorList[i].uniqueId);
            }
            return res;
        }


        public List<OutsideTerrain.PaintLayer> GetFixedLayersCopy()
        {
            var res = new List<OutsideTerrain.PaintLayer>();
            for (int i = 0; i < sectorList.Count; ++i)
            {
                res.Add(sectorList[i].FixedLayer);
            }
            return res;
        }
        #endregion

        #region called from editor
        public void Clear()
        {
            // Runs no SectorsChanged, so sectorLookup is not rebuilt and OnSectorsChanged is not
            // raised. UpdateFow subscriptions stay in place.
            foreach (var sector in sectorList)
            {
                sector.SetParentSectorList(null);
                sector.OwnerChanged -= OnSectorOwnerChanged;
            }
            sectorList.Clear();
        }

        public void Init()
        {
            // The empty case needs a Terrain component on the same object. The four default
            // sectors are added inside a mass edit, so SectorsChanged runs only once, at EndEdit.
            if (sectorList == null || sectorList.Count == 0)
            {
                BeginEdit(); // surpress events to sector graph until finished

                // must have 4 sectors, built as 4 quads that all share the middle vertex.
                Terrain terrain = GetComponent<Terrain>();
                // p is the terrain's corner and q the opposite corner; only their x and z values
                // are used.
                Vector3 p = terrain.GetPosition(),
                        q = p + terrain.terrainData.size;
                Vector3 middle = 0.5f * (p + q);

                sectorList = new List<ClientSector>();
                // Nine points: four corners, the center and four edge midpoints. Example: a
                // terrain at the origin of size 100 gives a first quad from pts 0, 8, 4 and 5 of
                // (0,0), (0,50), (50,50), (50,0).
                Pos[] pts =
                {
                        new Pos(p.x, p.z),       new Pos(q.x, p.z),     // 0 1
                        new Pos(q.x, q.z),       new Pos(p.x, q.z),     // 2 3
                        new Pos(middle.x, middle.z),                          // 4
                        new Pos(middle.x, p.z),  new Pos(q.x, middle.z),     // 5 6
                        new Pos(middle.x, q.z),  new Pos(p.x, middle.z),     // 7 8
                };

                // left
                {
                    var polytemp = new Polygon();
                    polytemp.Add(pts[0]);
                    polytemp.Add(pts[8]);
                    polytemp.Add(pts[4]);
                    polytemp.Add(pts[5]);
                    Add(new ClientSector(polytemp));
                }

                // top
                {
                    var polytemp = new Polygon();
                    polytemp.Add(pts[1]);
                    polytemp.Add(pts[5]);
                    polytemp.Add(pts[4]);
                    polytemp.Add(pts[6]);
                    Add(new ClientSector(polytemp));
                }

                // right
                {
                    var polytemp = new Polygon();
                    polytemp.Add(pts[2]);
                    polytemp.Add(pts[6]);
                    polytemp.Add(pts[4]);
                    polytemp.Add(pts[7]);
                    Add(new ClientSector(polytemp));
                }

                // bottom
                {
                    var polytemp = new Polygon();
                    polytemp.Add(pts[3]);
                    polytemp.Add(pts[7]);
                    polytemp.Add(pts[4]);
                    polytemp.Add(pts[8]);
                    Add(new ClientSector(polytemp));
                }

                EndEdit();
            }
            else
            {
                // After deserialization this restores the parent links and subscriptions. Removing
                // the handler before adding it keeps a repeated Init from subscribing twice. The
                // lookup is rebuilt because it is not serialized, but ids are not repaired on this
                // path.
                foreach (var sector in sectorList)
                {
                    sector.SetParentSectorList(this);
                    sector.OwnerChanged -= OnSectorOwnerChanged;
                    sector.OwnerChanged += OnSectorOwnerChanged;
                }
                RecomputeLookup();
            }
        }

        public void BeginEdit()
        {
            // Edits do not nest: one EndEdit ends any number of BeginEdit calls.
            massEdit = true;
        }

        public void EndEdit()
        {
            massEdit = false;
            SectorsChanged();
        }

        [ContextMenu("RecomputeLookup")]
        public void RecomputeLookup()
        {
            var terrain = GetComponent<Terrain>();
            if (terrain != null)
            {
                // Insets the area by 0.1 on each side in x and z. Example: a terrain at (0,0,0) of
                // size 100 gives an origin of (0.1,0,0.1) and an extent of 99.8 in x and z.
                var org = terrain.transform.position + new Vector3(0.1f, 0, 0.1f);
                var dim = terrain.terrainData.size - new Vector3(0.2f, 0, 0.2f);
                sectorLookup = new SectorLookup(this, org, dim, lookupDepth);
            }
        }

        public ClientSector FindSectorContaining(Pos point)
        {
            // If no lookup can be built, the lookup is switched off permanently and the call
            // repeats once, now taking the slow path.
            if (!useLookup)
                return SLOW_FindSectorContaining(point);

            if (sectorLookup == null)
            {
                RecomputeLookup();
                if (sectorLookup == null)
                {
                    useLookup = false; // cannot use lookup ever again.
                    return FindSectorContaining(point);
                }
            }

            return sectorLookup.GetSectorAt(point);
        }


        /// <summary>
        /// most simple but slowest implementation for sector lookup.
        /// </summary>
        public ClientSector SLOW_FindSectorContaining(Pos point)
        {
            // Returns the first sector in list order that contains the point, or null if none
            // does.
            ClientSector result = null;
            foreach (var sector in sectorList)
            {
                if (sector.SLOW_IsPointInside(point))
                {
                    return sector;
                }
            }
            return result;
        }


        /// <summary>
        /// Combines the given sectors into a single mesh.
        /// The caller is responsible for the object being destroyed properly.
        /// </summary>
        /// <returns>The FoW mesh.</returns>
        /// <param name="sectorIndices">Sectors.</param>
        /// <param name="fake">Whether to create a real visible fog of war.</param>
        public GameObject CreateFowMesh(List<int> sectorIndices, bool fake = false)
        {
            var verts = new List<Pos>();
            var tris = new List<int>();

            // For each index, the sector is triangulated, its triangle indices are shifted by the
            // number of vertices already collected, and then its vertices are appended. Example:
            // if the first sector has 4 vertices, index 0 of the second sector becomes 4. A
            // repeated index adds an overlapping copy.
            for (int i = 0; i < sectorIndices.Count; i++)
            {
                var sector = sectorList[sectorIndices[i]].sector;
                int[] secTris;
                sector.Triangulate(out secTris);
                int offset = verts.Count;
                for (int k = 0; k < secTris.Length; k++)
                    tris.Add(secTris[k] + offset);

                verts.AddRange(sector.GetVertexArray());
            }

            var vArray = new Vector3[verts.Count];
            // Every vertex is placed at height -55.
            for (int i = 0; i < verts.Count; ++i)
                vArray[i] = verts[i].ToVector3(-55.0f);

            GameObject entireFowMesh = new GameObject("Terrain Fow");

            var mesh = new Mesh();
            mesh.vertices = vArray;

            mesh.triangles = tris.ToArray();
            var mr = entireFowMesh.AddComponent<MeshRenderer>();
            mr.castShadows = false;
            mr.receiveShadows = false;
            // A new Material copy is made, so setting the color to transparent black does not
            // change the loaded asset. Setting fake selects FogOfWarUncover instead of
            // FieldOfView. The mesh and this material are not destroyed together with the
            // GameObject.
            mr.sharedMaterial = new Material((Material)Resources.Load(!fake ? "Materials/FieldOfView" : "Materials/FogOfWarUncover", typeof(Material)));
            mr.sharedMaterial.color = new Color(0, 0, 0, 0);
            var mf = entireFowMesh.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh;

            return entireFowMesh;
        }
        #endregion
    }
}
