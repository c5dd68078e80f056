/*
 * Drives editor-side per-frame work. The static constructor, run when the editor loads, hooks the
 * editor update loop, scene-view GUI and selection changes. On each editor tick DoUpdate fires the
 * UpdateOnce and Update events and tracks when compilation starts. Outside play mode it also calls
 * every registered IUpdateAlwaysEditor in priority order, drops dead entries, raises a
 * scene-change event and repaints the scene views when any target asks. Targets are held through
 * weak references in one list per priority index, filled by Register and emptied by UnRegister, or
 * by DoUpdate once a target has gone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using Seltalia.Shared;
using UnityEditor;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Seltalia.Client
{
    [InitializeOnLoad]
    public class UpdateAlwaysCaller
    {
        /// <summary>
        /// The outer index is the priority, lower first; each inner list holds weak references, so
        /// registration alone does not keep a target alive.
        /// </summary>
        private static readonly List<List<WeakReference<IUpdateAlwaysEditor>>> callbacks = new List<List<WeakReference<IUpdateAlwaysEditor>>>();

        /// <summary>
        /// Last scene path seen by DoUpdate; it starts null, so the first check outside play mode
        /// raises the scene-change event whenever the editor reports a non-null path.
        /// </summary>
        private static string currentScene;

        /// <summary>
        /// Incremented at the start of each DoUpdate call, before any callback runs.
        /// </summary>
        public static uint CurrentUpdate = 0;
        /// <summary>
        /// Copy of the selection, refreshed by OnSelectionChanged; it stays empty until the first
        /// selection change.
        /// </summary>
        public static UnityEngine.Object[] selectedObjects = new UnityEngine.Object[0];

        static UpdateAlwaysCaller()
        {
            EditorApplication.update += DoUpdate;
            SceneView.onSceneGUIDelegate += OnSceneGUI;
            Selection.selectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Handlers run on the next DoUpdate and are then removed by resetting the event to null; a
        /// handler added while UpdateOnce is running is dropped by that reset before it ever runs.
        /// </summary>
        public static event Action UpdateOnce;
        public static event Action Update;

        /// <summary>
        /// Polls on each editor update until timeSinceStartup reaches the deadline, then removes
        /// itself before calling action, so the action runs once. Started at 100 seconds with time
        /// 2.5, it fires on the first tick at or after 102.5. It hooks EditorApplication.update
        /// directly, so it also runs in play mode.
        /// </summary>
        public static void UpdateOnceAfter(Action action, float time)
        {
            // Declared as null first so the lambda can refer to itself when unsubscribing.
            EditorApplication.CallbackFunction toRun = null;

            double realTime = UnityEditor.EditorApplication.timeSinceStartup + time;
            toRun = () =>
                    {
                        if (EditorApplication.timeSinceStartup < realTime)
                        {
                            return;
                        }
                        EditorApplication.update -= toRun;
                        UnityEngine.Profiler.BeginSample(toRun.Method.Name);
                        action();
                        UnityEngine.Profiler.EndSample();
                    };
            EditorApplication.update += toRun;
        }

        public static event SceneView.OnSceneFunc onSceneGUIDelegate;

        public static event Action onSelectionChanged;

        /// <summary>
        /// Registers for update callback.
        /// Attention: always UnRegister when done, to avoid a sleeping monster.
        /// </summary>
        public static void Register(IUpdateAlwaysEditor toAdd)
        {
            Register(toAdd, UpdateAlwaysPriority.Default);
        }

        public static void Register(IUpdateAlwaysEditor toAdd, UpdateAlwaysPriority priority)
        {
            Register(toAdd, (uint)priority);
        }

        /// <summary>
        /// Adds empty lists until the priority index exists, so priority 3 on an empty table
        /// creates four lists; registering the same object twice adds two entries.
        /// </summary>
        public static void Register(IUpdateAlwaysEditor toAdd, uint priority)
        {
            while (callbacks.Count < priority + 1)
            {
                callbacks.Add(new List<WeakReference<IUpdateAlwaysEditor>>());
            }

            callbacks[(int)priority].Add(new WeakReference<IUpdateAlwaysEditor>(toAdd));
        }

        /// <summary>
        /// Removes every entry whose target is toRemove across all priorities and reports whether
        /// any was found.
        /// </summary>
        public static bool UnRegister(IUpdateAlwaysEditor toRemove)
        {
            bool found = false;
            for (int i = 0; i < callbacks.Count; i++)
            {
                // Iterating backwards keeps the indices valid while RemoveAt shifts later entries.
                for (int j = callbacks[i].Count - 1; j >= 0; j--)
                {
                    if (callbacks[i][j].TypedTarget == toRemove)
                    {
                        callbacks[i].RemoveAt(j);
                        found = true;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Calls to this method are removed from the callers' compiled code unless the NON_EXISTING
        /// symbol is defined.
        /// </summary>
        [Conditional("NON_EXISTING")]
        public static void BeginTraceEditorHang(string text)
        {
        }

        public static void EndTraceEditorHang()
        {
        }

        private static void DoUpdate()
        {
            CurrentUpdate++;

            CallAction("UpdateAlwaysCaller.UpdateOnce", UpdateOnce);
            UpdateOnce = null;
            
            CallAction("UpdateAlwaysCaller.Update", Update);

            // wasCompiling makes OnCompileStarted fire once per compile, on the first tick that
            // sees compilation, and is reset once compiling ends.
            if (EditorApplication.isCompiling)
            {
                if (!wasCompiling)
                {
                    wasCompiling = true;
                    EditorSaveEvents.RaiseOnCompileStarted();
                }

                // When this setting is on, play mode is stopped as soon as scripts start
                // recompiling.
                if (EditorApplication.isPlaying && EvilSettings.StopOnScriptReload)
                {
                    EditorApplication.isPlaying = false;
                }
            }
            else
            {
                wasCompiling = false;
            }

            // some event listeners may write data to assets when the editor is still in play mode
            // but GameObjects have already been cleared and re-serialized - this will mess everything up!
            if (Application.isPlaying)
            {
                return; // skip updating due to externals while the game is actually running
            }

            bool repaint = false;
            for (int i = 0; i < callbacks.Count; i++)
            {
                List<WeakReference<IUpdateAlwaysEditor>> cl = callbacks[i];
                // Walks each list from the end so dead entries can be removed in place; within one
                // priority, later registrations therefore run first.
                for (int k = cl.Count - 1; k >= 0; k--)
                {
                    // Drops entries whose target was collected or is a destroyed Unity object; the
                    // cast to UnityEngine.Object lets Unity's overloaded null check detect the
                    // destroyed case.
                    if (!cl[k].IsAlive || cl[k].TypedTarget == null || (cl[k].TypedTarget is UnityEngine.Object && ((UnityEngine.Object)(object)cl[k].TypedTarget) == null))
                    {
                        cl.RemoveAt(k);
                    }
                    else
                    {
                        Profiler.BeginSample(cl[k].TypedTarget.GetType().Name);
                        bool rep = false;
                        // Each target can request a scene-view repaint through rep; the requests
                        // are OR-ed together and served once after all targets have run.
                        cl[k].TypedTarget.UpdateAlways(ref rep);
                        repaint |= rep;
                        Profiler.EndSample();
                    }
                }
            }

            if (currentScene != EditorApplication.currentScene)
            {
                currentScene = EditorApplication.currentScene;
                EditorSaveEvents.RaiseOnAfterSceneChanged();
            }

            if (repaint)
            {
                SceneView.RepaintAll();
            }
        }


        /// <summary>
        /// The profiler sample is skipped entirely when no handler is subscribed.
        /// </summary>
        private static void CallAction(string profilingName, Action action)
        {
            if (action == null)
            {
                return;
            }


            Profiler.BeginSample(profilingName);
            action();
            Profiler.EndSample();

        }

        private static void OnSceneGUI(SceneView sceneView)
        {
            if (onSceneGUIDelegate == null)
            {
                return;
            }

            onSceneGUIDelegate(sceneView);
        }

        static void OnSelectionChanged()
        {
            selectedObjects = Selection.objects;
            if (onSelectionChanged != null)
            {
                Profiler.BeginSample("OnSelectionChanged");
                onSelectionChanged();
                Profiler.EndSample();
            }
        }

        /// <summary>
        /// True while the previous tick saw compilation; it is set and cleared only in DoUpdate.
        /// </summary>
        private static bool wasCompiling = false;
    }

    /// <summary>Order of the UpdateAlwaysCaller callbacks: lower runs first; Register without a priority uses Default.</summary>
    public enum UpdateAlwaysPriority : uint
    {
        /// <summary>
        /// These values are used directly as list indices in callbacks, so Early targets sit in
        /// list 0 and run before Default ones on each tick.
        /// </summary>
        Early = 0,
        Default = 1,
    }
}
