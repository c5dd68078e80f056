/*
 * Test walker that drives an Animator's walk parameters from an inspector speed, can move itself
 * forward, and measures its real ground speed. Leaving the terrain it started on sends it back to
 * its start position. FollowCamera targets it through the context menu or a click and shows its
 * measured speed.
 */
using UnityEngine;
using Seltalia.Client;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class WalkTestScript : MonoBehaviour
    {
        [Range(0, 14)]
        public float speed = 0;
        public bool manualMotionDelta = false;

        public bool showSpeed;
        private float speedMeasureStartTime;
        private Vector3 speedMeasureStart;
        private float lastSpeed;

        public Vector3 startPosition;
        public EvilTerrain myTerrain;

        private float currentWalkSpeed = 0f;

        [ContextMenu("Attach Camera")]
        void AttachCamera()
        {
            var camera = GameObject.Find("Camera");
            var follower = camera.GetOrAddComponent<FollowCamera>();
            // Setting Target turns showSpeed on for this walker and off for the previous target.
            follower.Target = transform;
        }

        void Start()
        {
            startPosition = transform.position;
            myTerrain = EvilTerrain.GetTerrainContaining(transform.position.ToPos());

            // Without a collider it gets a capsule sized from a child renderer's bounds, so camera
            // raycasts can pick it; the height is half the bounds' height, because extents are
            // half-sizes.
            if (GetComponent<Collider>() == null)
            {
                var collider = gameObject.AddComponent<CapsuleCollider>();
                var renderer = gameObject.GetComponentInChildren<Renderer>();
                var bounds = renderer.bounds;
                collider.center = bounds.center - collider.transform.position;
                collider.height = bounds.extents.y;
                collider.radius = 0.7f;
            }
        }

        void OnValidate()
        {
            var anim = GetComponent<Animator>();
            if (anim == null)
                return;

            // One lerp step of 0.001 per millisecond of frame time: at 16 ms, 16 steps close about
            // 1.6% of the gap to speed.
            var modFrameCount = Mathf.CeilToInt(Time.deltaTime * 1000f);
            while (modFrameCount-- > 0)
                currentWalkSpeed = Mathf.Lerp(currentWalkSpeed, speed, 0.001f);
            anim.SetBool("walk", currentWalkSpeed > 0f);
            anim.SetFloat("walk_speed", currentWalkSpeed);
        }

        void Update()
        {
            if (manualMotionDelta)
            {
                transform.position += Time.deltaTime * currentWalkSpeed * (transform.rotation * Vector3.forward);
            }

            var myCurrentTerrain = EvilTerrain.GetTerrainContaining(transform.position.ToPos());
            // Leaving the starting terrain resets the walker to its start position and restarts
            // the speed window, so the jump is not counted as movement.
            if (myCurrentTerrain != myTerrain)
            {
                myTerrain = myCurrentTerrain;
                transform.position = startPosition;

                speedMeasureStartTime = Time.time;
                speedMeasureStart = transform.position;
            }

            var currentTime = Time.time - speedMeasureStartTime;
            // Speed is averaged as straight-line distance over windows of at least 1.5 seconds: 3
            // units moved in 1.5 s gives 2 m/s.
            if (currentTime >= 1.5f)
            {
                lastSpeed = (transform.position - speedMeasureStart).magnitude / currentTime;

                speedMeasureStartTime = Time.time;
                speedMeasureStart = transform.position;
            }

            // Called every frame so the smoothed speed keeps converging, not only when the
            // inspector changes.
            OnValidate();
        }

        void OnGUI()
        {
            if (showSpeed)
                GUI.Label(new Rect(10f, 10f, 200f, 200f), lastSpeed + "m/s");
        }
    }
}
