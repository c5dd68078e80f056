/*
 * Finishes client start-up for a scene and reports to the server when the player's dungeon has
 * been built. In play mode, Awake shows the loading screen, stops scaled time, tells the loading
 * manager that booting is done and raises PostSceneInit so components waiting on it can run;
 * enabling triggers the globals' final init. Each update then polls the baking of the throne
 * room's tile visualization and, once a network client exists and baking is done, sends the
 * map-loaded message a single time.
 */
using SeltaliaAsync.Evil;
using UnityEngine;
using Seltalia.Client;
using Seltalia.Evil;
using Seltalia.Internal.Client;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class CustomInitializerFinalizer : EvilBehaviour, IEvilUpdate
    {
        /// <summary>
        /// Set once the map-loaded message is sent, so it goes out only once.
        /// </summary>
        bool mapLoadedSentToServer;
        float tellReadyAtTime;


        void IEvilUpdate.EvilUpdate()
        {
            if (!mapLoadedSentToServer && NetworkClient.Instance != null && PlayerDungeonFinished(AsyncTileBucketSystem.DataTypes.Walls))
            {
                mapLoadedSentToServer = true;
                // let the server know we are ready
                RNetworkServer.PlayerHasLoadedMap();
            }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();

            if (Application.isPlaying)
            {
                EvilUI.ShowLoadingScreen();
                Time.timeScale = 0.0f;

                LoadingManager.ClientBootingFinished();

                Globals.DepInitializer.RaiseDepEvent(DepInitializer.DepEvent.PostSceneInit);
            }
        }
        
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            ((IInitFinalizer)Globals.GetInstance()).FinalInit();
        }

        bool AtLeastOneBucketFinished(AsyncTileBucketSystem.DataTypes dataType)
        {
            // With no tile manager at the throne room tile there is nothing to wait for, so this
            // counts as finished.
            var tileManager = TileManagerClient.GetTileManager(ManagerBehaviour<PlayerStatsClient>.Instance.ThroneRoomPosition.ToTile());
            if(tileManager == null)
            {
                return true;
            }

            var tileVisualization = tileManager.GetComponent<TileVisualization>();

            var buckets = tileVisualization.GetBucketSystem(dataType).Buckets;
            foreach (var bucket in buckets)
            {
                // A single bucket with at least one available result is enough for true.
                if(bucket.ResultAvailableCounter > 0)
                {
                    return true;
                }
            }
            
            return false;
        }

        bool PlayerDungeonFinished(AsyncTileBucketSystem.DataTypes dataType)
        {
            var tileManager = TileManagerClient.GetTileManager(ManagerBehaviour<PlayerStatsClient>.Instance.ThroneRoomPosition.ToTile());
            if(tileManager == null)
            {
                return true;
            }

            var tileVisualization = tileManager.GetComponent<TileVisualization>();

            // Zero means the visualization has not recorded a completed request frame yet, so
            // baking cannot be finished.
            if(tileVisualization.LastRequestsDoneFrame == 0)
            {
                return false;
            }

            var done = BucketBaker.Instance.IsFrameDone(tileVisualization.LastRequestsDoneFrame);
            return done;
        }

        protected override void EvilStart()
        {
            base.EvilStart();
            if (Application.isPlaying)
            {
            }
        }

        /// <summary>
        /// Explicit interface property forwarding to the inherited updater field.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return this._Debug_Updater; }
            set { this._Debug_Updater = value; }
        }
    }
}
