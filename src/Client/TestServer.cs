/*
 * Runs a local NetworkServer inside a Unity scene. Start writes the template and
 * animation-assignment block files into the working directory if they are absent, reloads the
 * config, creates the server and, when a map name is set, starts a Deathmatch game on that map.
 * Update pumps the server every frame, optionally sleeping frameDelayMs, until the server has shut
 * down and is not saving; it then removes the component, and OnDestroy disposes the server.
 */
namespace Seltalia.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    using Seltalia.Shared;
    using Seltalia.Evil;
    using Seltalia.Internal.Server;

    using UnityEngine;

    internal class TestServer : MonoBehaviour
    {
        public string audioLanguage = "de";

        public string map;
        public int frameDelayMs;
        NetworkServer server;

        void Start()
        {
            // Existing files are never refreshed; delete them to have them generated again.
            if (!File.Exists("templates.block"))
            {
                TemplateManager.ForceLoadAllTemplates();
                DungeonInitializer.ExportNonSceneTemplates("templates.block");
            }
            if (!File.Exists("allAnimationAssignments.block"))
            {
                var all = DungeonInitializer.GenerateAllAnimationAssignments();
                var block = Factory<List<ServerAnimationAssignment>>.Instance.SerializeBlock(all, null, false);
                File.WriteAllText("allAnimationAssignments.block", block.ToTopLevelString(), System.Text.Encoding.UTF8);
            }

            Config.ReloadConfig();

            server = new NetworkServer(false, false, true);

            // On failure Start returns early and the map setup is skipped.
            if (!server.Initialized)
            {
                LoggingBase<UnityEngine.Object>.Error("Could not initialize NetworkServer; aborting...");
                return;
            }

            if (!String.IsNullOrEmpty(map))
            {
                var scene = new SceneInfo(map, 4, PlayerFaction.None);
                NetworkServer.SetScene(scene, GameMode.Deathmatch);
                LoggingBase<UnityEngine.Object>.Info("BootServerMap: " + scene.SceneName);
                NetworkServer.StartGame(scene, audioLanguage);
                NetworkServer.SetServerSpeed(1.0f);
            }

            SeltaliaAsync.Evil.AsyncWorker.SetDebugSync(false);
            LoggingBase<UnityEngine.Object>.Info("Entering main loop...");
        }

        void Update()
        {
            // Destroying waits until any save in progress has ended.
            if (server.IsShutdown && !server.IsSaving)
                Destroy(this);
            else
            {
                server.Update();

                // Sleeps on the Unity main thread, which throttles both the server and the frame
                // rate.
                if (frameDelayMs > 0)
                    Thread.Sleep(frameDelayMs);
            }
        }

        void OnDestroy()
        {
            // The server is null if Start never ran.
            if (server != null)
                server.Dispose();
        }
    }
}
