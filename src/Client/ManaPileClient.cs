/*
 * Shows a mana pile's synced StoredAmount as spawned ball objects, filling big balls before small
 * ones. Enabling subscribes to config reloads and camera mode changes and applies both at once. A
 * reload destroys all balls and resizes the slot arrays from config. Camera mode decides whether
 * the balls are active and whether the per-frame update is registered, and that update tracks when
 * the pile comes near the camera view. Balls are only refreshed while near: on entering view or
 * after a property sync.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class ManaPileClient : EvilBehaviour, ISynchDataUpdate, IEvilUpdate
    {
        [SerializeField]
        private GameObject smallBallPrefab;
        [SerializeField]
        private GameObject bigBallPrefab;
        [SynchFrom((ushort)31598)]
        public float StoredAmount;

        private ManaBallClient[] smallBalls;
        private ManaBallClient[] bigBalls;

        /// <summary>
        /// Last near-view result; EvilUpdate redraws only when it flips.
        /// </summary>
        private bool isNearCamera;
        /// <summary>
        /// Holds the last value passed to SetActiveAll, so repeated calls with the same value do
        /// nothing.
        /// </summary>
        private bool isActivated;

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            Config.OnAfterConfigReloadClient += OnAfterConfigReload;
            // Called once directly so the arrays exist before any sync or update reaches
            // UpdateBalls.
            OnAfterConfigReload();

            if (GodsCamera.instance != null)
            {
                GodsCamera.instance.OnModeChanged += OnCameraModeChanged;
                // Applies the camera's current mode now instead of waiting for the next change.
                if (GodsCamera.instance.CurrentTerrain != null)
                    OnCameraModeChanged(GodsCamera.instance.cameraStatus, GodsCamera.instance.CurrentTerrain.GetComponent<EntityReference>().Owner);
            }
        }

        protected override void OnEvilDisable()
        {
            if (GodsCamera.instance != null)
                GodsCamera.instance.OnModeChanged -= OnCameraModeChanged;
            Config.OnAfterConfigReloadClient -= OnAfterConfigReload;
            base.OnEvilDisable();
        }

        private void OnAfterConfigReload()
        {
            DestroyAll();
            smallBalls = new ManaBallClient[Config.ManaBallMaxSmallCount];
            bigBalls = new ManaBallClient[Config.ManaBallMaxBigCount];
            OnAfterPropertySynch();
        }

        /// <summary>
        /// Home leaves the state as it is. Dungeon views activate the balls only when this pile's
        /// owner matches the viewed dungeon's owner, and every other mode hides them.
        /// </summary>
        private void OnCameraModeChanged(GodsCamera.CameraStatus mode, OwnerEn owner)
        {
            switch (mode)
            {
                case GodsCamera.CameraStatus.Home:
                    break;
                case GodsCamera.CameraStatus.DungeonMine:
                case GodsCamera.CameraStatus.DungeonNotMine:
                    SetActiveAll(OwnerClient.Get(this) == owner);
                    break;
                default:
                    SetActiveAll(false);
                    break;
            }
        }

        /// <summary>
        /// Toggles every created ball. The per-frame update stays registered only while active, so
        /// near-view checks stop while the balls are hidden.
        /// </summary>
        private void SetActiveAll(bool active)
        {
            if (isActivated == active)
                return;
            isActivated = active;

            if (bigBalls != null)
            {
                for (int i = 0; i < bigBalls.Length; i++)
                    if (bigBalls[i] != null)
                        bigBalls[i].gameObject.SetActive(active);
            }
            if (smallBalls != null)
            {
                for (int i = 0; i < smallBalls.Length; i++)
                    if (smallBalls[i] != null)
                        smallBalls[i].gameObject.SetActive(active);
            }

            if (active)
                RegisterUpdate();
            else
                UnregisterUpdate();
        }

        public void EvilUpdate()
        {
            bool near = GodsCamera.instance.Camera.IsPointNearlyVisible(transform.position);
            if (isNearCamera != near)
            {
                isNearCamera = near;
                UpdateBalls(isNearCamera);
            }
        }

        public void OnAfterPropertySynch()
        {
            if (isNearCamera)
                UpdateBalls(true);
        }

        /// <summary>
        /// Walks the big slots, then the small ones, spending value as it goes. A big slot shows
        /// only while a full big capacity remains, but a small slot shows for any positive
        /// remainder. For example, with big capacity 100, small capacity 10, two big and three
        /// small slots, and 250 stored, both big balls show (leaving 50) and all three small ones
        /// show. With 5 stored, the big balls are hidden and the first small one shows. When not
        /// visible, every ball is hidden. Balls are created on first use.
        /// </summary>
        private void UpdateBalls(bool isVisibe)
        {
            float value = StoredAmount;

            for (var i = 0; i < bigBalls.Length; i++)
            {
                if (!isVisibe || value <= 0)
                {
                    if (bigBalls[i] != null)
                        bigBalls[i].gameObject.SetRenderersVisible(false);
                    continue;
                }

                // A remainder below one big capacity hides that big slot and goes on to
                // the small balls.
                if (value >= Config.ManaBallBigCapacity)
                {
                    if (bigBalls[i] == null)
                        bigBalls[i] = CreateManaBall(bigBallPrefab);
                    bigBalls[i].gameObject.SetRenderersVisible(true);

                    value -= Config.ManaBallBigCapacity;
                }
                else if (bigBalls[i] != null)
                    bigBalls[i].gameObject.SetRenderersVisible(false);
            }

            for (var i = 0; i < smallBalls.Length; i++)
            {
                if (!isVisibe || value <= 0)
                {
                    if (smallBalls[i] != null)
                        smallBalls[i].gameObject.SetRenderersVisible(false);
                    continue;
                }

                if (smallBalls[i] == null)
                    smallBalls[i] = CreateManaBall(smallBallPrefab);
                smallBalls[i].gameObject.SetRenderersVisible(true);
                value -= Config.ManaBallSmallCapacity;
            }
        }

        private ManaBallClient CreateManaBall(GameObject prefab)
        {
            // Spawns at a random point within one unit of the pile, passed through
            // GetGroundPosition and raised 0.3. The ball is then parented to the pile with its
            // spring enabled.
            var gameObject = (GameObject)Instantiate(prefab, (transform.position + Random.insideUnitSphere).GetGroundPosition() + new Vector3(0, 0.3f, 0), Quaternion.identity);
            gameObject.Hack_AddParticleCulling();
            gameObject.transform.parent = transform;
            var ball = gameObject.GetOrAddComponent<ManaBallClient>();
            ball.EnableSpring();
            return ball;
        }

        /// <summary>
        /// Destroys the whole ball objects and nulls both arrays; OnAfterConfigReload allocates new
        /// arrays right after.
        /// </summary>
        private void DestroyAll()
        {
            if (bigBalls != null)
            {
                for (var i = 0; i < bigBalls.Length; i++)
                {
                    if (bigBalls[i] == null)
                        continue;
                    Destroy(bigBalls[i].gameObject);
                }
            }
            bigBalls = null;

            if (smallBalls != null)
            {
                for (var i = 0; i < smallBalls.Length; i++)
                {
                    if (smallBalls[i] == null)
                        continue;
                    Destroy(smallBalls[i].gameObject);
                }
            }
            smallBalls = null;
        }
    }
}
