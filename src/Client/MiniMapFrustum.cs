/*
 * Draws the main camera's view outline as four thin lines on whichever minimap covers the camera's
 * position. Each update projects the viewport corners down to the minimap's height, converts them
 * to fractions of the terrain size, and places one stretched, rotated image per edge inside a
 * container that is reparented under that minimap. Work is skipped while neither the camera nor
 * the minimap moves, and the container is hidden when no minimap applies. Enabling builds the
 * container and lines, and disabling destroys them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class MiniMapFrustum : EvilBehaviour, IEvilUpdate
    {

        /// <summary>
        /// Parent of the four lines; it is stretched over the active minimap, so line anchors are
        /// fractions of the map.
        /// </summary>
        RectTransform container;
        GodsCamera mainCamera;
        Vector3 cameraPos;
        Vector3 minimapPos;

        [SerializeField]
        Color lineColor = Color.white;
        MiniMapFrustum instance;

        public bool drawLines = true;
        RectTransform[] lines = new RectTransform[4];

        void IEvilUpdate.EvilUpdate()
        {
            MiniMap minimap = MiniMap.GetMiniMapContaining(mainCamera.transform.position);
            if (minimap == null || minimap.Terrain == null)
            {
                // Resetting the cached camera position makes the change test fail, which forces a
                // full redraw once a minimap applies again.
                cameraPos = Vector2.zero;
                if (container != null)
                {
                    container.gameObject.SetActive(false);
                }
                return;
            }

            // Nothing has moved since the last drawn frame, so the lines are still correct.
            if (cameraPos == mainCamera.transform.position && minimapPos == minimap.transform.position)
                return;

            container.gameObject.SetActive(true);
            container.SetParent(minimap.transform, false);
            container.SetAsLastSibling();
            container.pivot = Vector2.zero;
            container.anchorMin = Vector2.zero;
            container.anchorMax = Vector2.one;
            container.anchoredPosition = Vector2.zero;
            container.offsetMax = Vector2.zero;

            cameraPos = mainCamera.transform.position;
            minimapPos = minimap.transform.position;

            // Screen corners in viewport terms at the near plane: 0 bottom left, 1 top left, 2 top
            // right, 3 bottom right.
            Vector3[] viewportPoints = new Vector3[4];
            viewportPoints[0] = new Vector3(0, 0, mainCamera.GetComponent<Camera>().nearClipPlane);
            viewportPoints[1] = new Vector3(0, 1, mainCamera.GetComponent<Camera>().nearClipPlane);
            viewportPoints[2] = new Vector3(1, 1, mainCamera.GetComponent<Camera>().nearClipPlane);
            viewportPoints[3] = new Vector3(1, 0, mainCamera.GetComponent<Camera>().nearClipPlane);

            float heightDifference = mainCamera.Height - minimap.Height;
            Vector2[] normalized = new Vector2[4];
            for (int i = 0; i < 4; i++) // 4 Corners of the screen frustum
            {
                Vector3 zero = new Vector3();
                zero = viewportPoints[i];
                zero = mainCamera.GetComponent<Camera>().ViewportToWorldPoint(zero);
                // Extends the ray from the camera through the corner until it has dropped by
                // heightDifference and reached the minimap plane. Example: with camera height 30,
                // map height 0 and a corner 0.5 below the camera, the offset is scaled by 60.
                zero = cameraPos - (zero - cameraPos) * heightDifference / (zero.y - cameraPos.y);
                zero -= minimap.Terrain.transform.position;
                normalized[i] = new Vector2(zero.x / minimap.Size.X, zero.z / minimap.Size.Z);
                viewportPoints[i] = Swizzle.XZ(zero);
            }
            // The width-to-depth ratio lets SetLineFromTo measure horizontal spans in map heights;
            // the four calls draw the left, bottom, top and right edges.
            float ratio = 1.0f * minimap.Size.X / minimap.Size.Z;
            SetLineFromTo(lines[0], normalized[0], normalized[1], viewportPoints[0], viewportPoints[1], ratio);
            SetLineFromTo(lines[1], normalized[0], normalized[3], viewportPoints[0], viewportPoints[3], ratio);
            SetLineFromTo(lines[2], normalized[1], normalized[2], viewportPoints[1], viewportPoints[2], ratio);
            SetLineFromTo(lines[3], normalized[3], normalized[2], viewportPoints[3], viewportPoints[2], ratio);
        }
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            if (instance != null)
            {
                Destroy(this);
                return;
            }

            instance = this;
            mainCamera = GodsCamera.instance;
            cameraPos = Vector3.zero;

            // The container and lines start under this camera's object and move to a minimap on
            // the first update that finds one.
            container = new GameObject("MiniMapFrustum").AddComponent<RectTransform>();
            container.SetParent(transform, false);

            for (int i = 0; i < lines.Length; i++)
            {
                Image img = new GameObject("Line").AddComponent<Image>();
                img.color = lineColor;
                RectTransform line = img.rectTransform;
                line.SetParent(container, false);
                // A one-unit square with a bottom-left pivot; the vertical anchor stretch set in
                // SetLineFromTo gives it length while it stays one unit wide.
                line.sizeDelta = new Vector2(1, 1);
                line.pivot = Vector2.zero;
                lines[i] = line;
            }
        }
        protected override void OnEvilDisable()
        {
            if (instance == this)
            {
                instance = null;
            }

            base.OnEvilDisable();
            if (container != null && container.gameObject != null)
            {
                Destroy(container.gameObject);
            }

        }
        /// <summary>
        /// Anchors the line at the start fraction and stretches it upward by the edge length,
        /// measured in map heights by scaling x by ratioX, then rotates it from up onto the edge's
        /// world direction. Example: with ratioX 2, a span of 0.1 across and 0 deep becomes a
        /// length of 0.2 map heights, the same as 0.1 of the map width.
        /// </summary>
        private void SetLineFromTo(RectTransform line, Vector3 normalizedFrom, Vector3 normalizedTo,
                                   Vector2 from, Vector2 to, float ratioX = 1f)
        {
            Vector2 normalizedLineDirection = new Vector2(ratioX * (normalizedTo.x - normalizedFrom.x),
                                                           normalizedTo.y - normalizedFrom.y);

            line.anchorMin = normalizedFrom;
            line.anchorMax = line.anchorMin + new Vector2(0, normalizedLineDirection.magnitude);

            // calculate the correct rotation and position
            line.localRotation = Quaternion.FromToRotation(Vector3.up, to - from);
            line.anchoredPosition = Vector2.zero;
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get
            {
                return _Debug_Updater;
            }
            set
            {
                _Debug_Updater = value;
            }
        }

    }
}
