/*
 * Draws a UI minimap of one terrain, keeps one icon or ping per provider on it, and turns clicks
 * on it into camera moves and unit orders. Subclasses supply the terrain and a dependency check.
 * Setup waits on the dependency initializer for terrain creation; OnDepEnabled then registers the
 * map in a static list, fits the image to the terrain's aspect ratio and subscribes to provider
 * events, and OnDepDisabled undoes all of that. Icons and pings are made for providers that
 * already exist and for ones announced later, and each is shown only while its provider stands on
 * this map's terrain.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using NGUI;

namespace Seltalia.Client
{
    /// <summary>
    /// Class that manages all <see cref="MiniMapIcon"/>s, moves icons and controls
    /// the movement of the camera.
    /// </summary>
    public abstract class MiniMap : NGUI.UIBehaviour, IDepInitialized, IPointerExitHandler, IPointerEnterHandler, IPointerDownHandler, IDragHandler
    {
        /// <summary>
        /// Layout position captured in EvilAwake; each enable adds the centering offset to it
        /// rather than to the current position, so repeated enables don't drift.
        /// </summary>
        public Vector3 basePosition;
        public Transform NeutralLayer;
        public Transform OwnLayer;
        public Transform EnemyLayer;
        public Transform SpecialLayer;
        /// <summary>
        /// size of minmap in game units
        /// </summary>
        public Pos Size { get; private set; }

        [SerializeField]
        protected Animator highlight;
        /// <summary>
        /// Every enabled minimap, shared across instances; the static lookups scan it in
        /// registration order and return the first match.
        /// </summary>
        protected static List<MiniMap> miniMaps = new List<MiniMap>();
        protected RawImage minimap;
        protected GodsCamera mainCamera;
        protected Camera uiCamera;
        private Canvas canvas;
        /// <summary>
        /// Set on pointer enter and on left press, cleared on pointer exit; drags move the camera
        /// only while it is set.
        /// </summary>
        private bool receiveMouseDown;

        /// <summary>
        /// height of this minimap, calculated along the x z axis
        /// </summary>
        public float Height { get; protected set; }
        /// <summary>
        /// Pivot of the image rect, used as the normalized origin when converting between map and
        /// world positions.
        /// </summary>
        public Vector3 Offset { get { return minimap.rectTransform.pivot; } }
        public Vector3 SpriteSize { get { return minimap.rectTransform.sizeDelta; } }
        /// <summary>
        /// The terrain this minimap belongs to
        /// </summary>
        public abstract EvilTerrain Terrain { get; }
        /// <summary>
        /// One icon per provider; entries are added on create and removed on delete, which is why
        /// bulk deletion copies the keys first.
        /// </summary>
        private Dictionary<MiniMapIconProvider, MiniMapIcon> miniMapIcons = new Dictionary<MiniMapIconProvider, MiniMapIcon>();
        private Dictionary<MiniMapPingProvider, MiniMapPing> miniMapPings = new Dictionary<MiniMapPingProvider, MiniMapPing>();

        protected override void EvilAwake()
        {
            base.EvilAwake();
            minimap = GetComponent<RawImage>();
            basePosition = transform.localPosition;
        }

        /// <summary>
        /// Defers setup until the terrain exists: the initializer calls OnDepEnabled once
        /// DependencyCheck passes after a TerrainCreated event.
        /// </summary>
        protected override void OnEvilEnable()
        {
            Globals.DepInitializer.InitOnDependency(this, DependencyCheck, DepInitializer.DepEvent.TerrainCreated);
        }

        protected abstract bool DependencyCheck();

        protected override void OnEvilDisable()
        {
            Globals.OnDepInitUnityDisable(this);
        }

        public virtual void OnDepEnabled()
        {
            LoggingBase<UnityEngine.Object>.Assert(!miniMaps.Contains(this), "MiniMap already registered");
            miniMaps.Add(this);
            mainCamera = GodsCamera.instance;
            mainCamera.CurrentTerrainChanged += RegionChanged;
            if (EvilUI.Instance != null)
            {
                canvas = EvilUI.Instance.GetComponent<Canvas>();
            }
            if (canvas != null)
            {
                uiCamera = canvas.worldCamera;
            }

            // GetOrAddComponent keeps the UI camera at a single frustum overlay even when several
            // maps enable.
            if (uiCamera != null)
            {
                uiCamera.GetOrAddComponent<MiniMapFrustum>();
            }

            // Shrinks the shorter image side to match the terrain's aspect ratio and shifts by
            // half the removed length to center it. Example: a 200×200 image over terrain 100 wide
            // and 200 deep gets width 200·100/200 = 100 and moves 0.5·(200−100) = 50 right.
            // SpriteSize still returns the old size here because sizeDelta is only written
            // afterwards.
            Size = Terrain.TerrainSize;
            Vector3 spriteSize = SpriteSize;
            Vector3 anchor = Vector3.zero;
            if (Size.X < Size.Z)
            {
                spriteSize.x = spriteSize.y * Size.X / Size.Z;
                anchor.x += 0.5f * (SpriteSize.y - spriteSize.x);
            }
            else
            {
                spriteSize.y = spriteSize.x * Size.Z / Size.X;
                anchor.y += 0.5f * (SpriteSize.x - spriteSize.y);
            }
            minimap.rectTransform.sizeDelta = spriteSize;

            transform.localPosition = basePosition + anchor;

            // Creates icons for providers registered before this map, then subscribes for later
            // ones.
            miniMapIcons.Clear();
            for (int i = 0; i < MiniMapIconProvider.All.Count; i++)
            {
                CreateMiniMapIcon(MiniMapIconProvider.All[i]);
            }
            MiniMapIconProvider.OnProviderEnabled += CreateMiniMapIcon;

            // Pings are built the same way, but are announced through the initialized event.
            miniMapPings.Clear();
            for (int i = 0; i < MiniMapPingProvider.All.Count; i++)
            {
                CreateMiniMapPing(MiniMapPingProvider.All[i]);
            }
            MiniMapPingProvider.OnProviderInitialized += CreateMiniMapPing;
        }

        /// <summary>
        /// Mirrors OnDepEnabled: unregisters the map, unsubscribes and removes every icon and ping.
        /// </summary>
        public virtual void OnDepDisabled()
        {
            LoggingBase<UnityEngine.Object>.Assert(miniMaps.Contains(this), "MiniMap not registered");
            miniMaps.Remove(this);

            if (mainCamera != null)
            {
                mainCamera.CurrentTerrainChanged -= RegionChanged;
            }

            MiniMapIconProvider.OnProviderEnabled -= CreateMiniMapIcon;
            MiniMapIconProvider[] providers = miniMapIcons.Keys.ToArray();
            for (int i = 0; i < providers.Length; i++)
            {
                DeleteMiniMapIcon(providers[i]);
            }
            miniMapIcons.Clear();

            MiniMapPingProvider.OnProviderInitialized -= CreateMiniMapPing;
            MiniMapPingProvider[] pingProviders = miniMapPings.Keys.ToArray();
            for (int i = 0; i < pingProviders.Length; i++)
            {
                DeleteMiniMapPing(pingProviders[i]);
            }
            miniMapPings.Clear();
        }

        /// <summary>
        /// Plays the highlight animation when the camera moves onto this map's terrain; a map
        /// without an animator does nothing.
        /// </summary>
        private void RegionChanged()
        {
            if (Terrain == GodsCamera.instance.CurrentTerrain && highlight != null)
            {
                highlight.SetTrigger("Highlight");
            }
        }

        /// <summary>
        /// Replaces any existing icon for the provider, puts the new one on this map's layer and
        /// initializes it against this map, then sets its visibility from the terrain the provider
        /// currently stands on before listening for region changes and disabling.
        /// </summary>
        private void CreateMiniMapIcon(MiniMapIconProvider provider)
        {
            if (provider == null)
            {
                return;
            }

            // Delete previous MiniMapIcon
            DeleteMiniMapIcon(provider, false);

            // Create new minimap icon
            MiniMapIcon miniMapIcon = new GameObject(provider.name + "_MiniMapIcon").AddComponent<MiniMapIcon>();
            miniMapIcon.gameObject.layer = gameObject.layer;
            miniMapIcon.transform.rotation = Quaternion.identity;
            miniMapIcon.Init(provider, this);
            miniMapIcon.gameObject.SetActive(true);

            miniMapIcons.Add(provider, miniMapIcon);
            provider.OnProviderRegionChanged += IconRegionChanged;
            IconRegionChanged(provider, EvilTerrain.GetTerrainContaining(provider.transform.position.ToPos()));
            provider.OnProviderDisabled += DeleteMiniMapIcon;
        }

        /// <summary>
        /// Visible only when the reported terrain is this map's own, so other maps hide their copy
        /// of the same provider's icon.
        /// </summary>
        private void IconRegionChanged(MiniMapIconProvider provider, EvilTerrain terrain)
        {
            MiniMapIcon miniMapIcon;
            if (provider != null && miniMapIcons.TryGetValue(provider, out miniMapIcon))
            {
                miniMapIcon.gameObject.SetActive(Terrain == terrain);
            }
        }

        private void DeleteMiniMapIcon(MiniMapIconProvider provider)
        {
            DeleteMiniMapIcon(provider, true);
        }

        /// <summary>
        /// The unregister flag is false when a create replaces an icon, so only the entry and its
        /// GameObject go; when true, the provider's handlers are dropped as well.
        /// </summary>
        private void DeleteMiniMapIcon(MiniMapIconProvider provider, bool unregister)
        {
            if (unregister && provider != null)
            {
                provider.OnProviderDisabled -= DeleteMiniMapIcon;
                provider.OnProviderRegionChanged -= IconRegionChanged;
            }

            MiniMapIcon icon;
            if (miniMapIcons.TryGetValue(provider, out icon))
            {
                if (icon != null && icon.gameObject != null)
                {
                    Object.Destroy(icon.gameObject);
                }
                miniMapIcons.Remove(provider);
            }
        }

        /// <summary>
        /// The previous ping is removed even when the local client has no mission goal manager, in
        /// which case no new ping is made.
        /// </summary>
        private void CreateMiniMapPing(MiniMapPingProvider provider)
        {
            DeleteMiniMapPing(provider, false);

            MissionGoalManagerClient missionGoalManager = ManagerBehaviour<MissionGoalManagerClient>.GetInstance(OwnerClient.Myself, false);
            if (missionGoalManager == null)
            {
                return;
            }

            // The prefab is chosen by the provider's ping type, and the copy is parented to the
            // map without keeping its world position.
            MiniMapPing miniMapPing = Object.Instantiate(missionGoalManager.GetPingPrefab(provider.PingType));
            miniMapPing.name = provider.name + "_" + provider.PingType + "Ping";
            miniMapPing.transform.SetParent(transform, false);
            miniMapPing.transform.rotation = Quaternion.identity;
            miniMapPing.Init(provider);
            miniMapPing.gameObject.SetActive(true);

            miniMapPings.Add(provider, miniMapPing);
            provider.OnProviderRegionChanged += PingRegionChanged;
            PingRegionChanged(provider, EvilTerrain.GetTerrainContaining(provider.transform.position.ToPos()));
            provider.OnProviderDisabled += DeleteMiniMapPing;
        }

        private void PingRegionChanged(MiniMapPingProvider provider, EvilTerrain terrain)
        {
            MiniMapPing miniMapPing;
            if (provider != null && miniMapPings.TryGetValue(provider, out miniMapPing))
            {
                miniMapPing.gameObject.SetActive(Terrain == terrain);
            }
        }

        private void DeleteMiniMapPing(MiniMapPingProvider provider)
        {
            DeleteMiniMapPing(provider, true);
        }

        private void DeleteMiniMapPing(MiniMapPingProvider provider, bool unregister)
        {
            if (unregister && provider != null)
            {
                provider.OnProviderDisabled -= DeleteMiniMapPing;
                provider.OnProviderRegionChanged -= PingRegionChanged;
            }

            MiniMapPing pingObject;
            if (miniMapPings.TryGetValue(provider, out pingObject))
            {
                // Unity's object test is false for destroyed pings, so FadeOut only runs on live
                // ones; the entry is removed either way.
                if (pingObject)
                {
                    pingObject.FadeOut();
                }
                miniMapPings.Remove(provider);
            }
        }

        /// <summary>
        /// A map with no terrain disables its image and itself, so it neither shows nor handles
        /// input.
        /// </summary>
        protected override void EvilStart()
        {
            base.EvilStart();
            if (Terrain == null)
            {
                minimap.enabled = false;
                enabled = false;
            }

        }

        /// <summary>
        /// Turns a screen point into a terrain point. The point is brought into the map's local
        /// space (through the UI camera unless the canvas is an overlay), divided by the image size
        /// and shifted by the pivot to get a 0..1 fraction, then scaled by the collider's full
        /// width and depth from the terrain position. Example: a fraction of (0.25, 0.5) on a
        /// collider with extents 50 by 100 gives offsets of 25 in x and 100 in z; the fraction's y
        /// feeds world z.
        /// </summary>
        private Vector3 ScreenToWorld(Vector3 position)
        {
            Vector3 local;
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                local = transform.InverseTransformPoint(position).CmpDivide(SpriteSize) + Offset;
            }
            else
            {
                local = transform.InverseTransformPoint(uiCamera.ScreenToWorldPoint(position)).CmpDivide(SpriteSize) + Offset;
            }
            Vector3 worldPos = Terrain.transform.position;
            worldPos.x += 2 * Terrain.GetComponent<Collider>().bounds.extents.x * local.x;
            worldPos.z += 2 * Terrain.GetComponent<Collider>().bounds.extents.z * local.y;

            return worldPos;
        }

        #region event triggers

        public void OnDrag(PointerEventData data)
        {
            if (Terrain == null)
            {
                return;
            }

            // Dragging keeps recentering the camera while the left button is held and the pointer
            // has not left the map.
            if (data.button == PointerEventData.InputButton.Left && receiveMouseDown)
            {
                mainCamera.MoveCameraTo(ScreenToWorld(data.position));
            }
        }

        public void OnPointerDown(PointerEventData data)
        {
            if (Terrain == null)
            {
                return;
            }

            if (data.button == PointerEventData.InputButton.Left)
            {
                receiveMouseDown = true;
                mainCamera.MoveCameraTo(ScreenToWorld(data.position));
            }
            else if (data.button == PointerEventData.InputButton.Right)
            {
                // A right press issues an order at the clicked terrain point, passing the inverted
                // Shift state.
                RTSControl.Instance.GiveOrder(ScreenToWorld(data.position), true, !ShiftPressed(), false);
            }
        }

        public void OnPointerEnter(PointerEventData data)
        {
            receiveMouseDown = true;
        }

        public void OnPointerExit(PointerEventData data)
        {
            receiveMouseDown = false;
        }

        #endregion

        /// <summary>
        /// Ask if position lies on any minimap.
        /// Returns the minimap or null if there is not one at provided postion
        /// </summary>
        public static MiniMap GetMiniMapContaining(Vector3 position)
        {
            // Relies on each terrain's containment test, so overlapping terrains resolve to the
            // earliest registered map.
            for (int i = 0; i < miniMaps.Count; i++)
            {
                if (miniMaps[i].Terrain != null && miniMaps[i].Terrain.ContainsPos(position.ToPos()))
                {
                    return miniMaps[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Convert worldCoordinates into position on this minimap
        /// </summary>
        public Vector3 WorldToMiniMapPosition(Vector3 worldPos)
        {
            // Subtracts the terrain origin, divides by the terrain size and removes the pivot,
            // swaps y and z so world depth becomes the map's vertical axis, then scales by the
            // image size. Example: on a 100×200 terrain with pivot (0.5, 0.5), a point 50 across
            // and 100 deep gives x and y of 0, which is the image pivot.
            Vector3 normalizedPosition = (worldPos - Terrain.transform.position).CmpDivide(Size.ToVector3(1f)) - Offset;
            return Swizzle.XZY(normalizedPosition).CmpMultiply(SpriteSize);
        }

        /// <summary>
        /// Returns a world space position on the correct minimap or Vector3.one multiplied with -100
        /// </summary>
        public static Vector3 GetPositionOnMiniMap(Vector3 worldPos)
        {
            for (int i = 0; i < miniMaps.Count; i++)
            {
                if (miniMaps[i].Terrain != null && miniMaps[i].Terrain.ContainsPos(worldPos.ToPos()))
                {
                    return miniMaps[i].WorldToMiniMapPosition(worldPos);
                }
            }
            return Vector3.one * -100.0f;
        }
    }
}
