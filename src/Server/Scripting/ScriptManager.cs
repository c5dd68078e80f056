/*
 * Decides how script activities run by priority and looks up global script variables.
 * AddPriorityScript routes each activity: an Idle one plays unmuted only when nothing else is
 * running, while a Secondary or Primary one first pre-empts any idle script and then joins its own
 * queue. The head of each queue is the running activity, and the other entries wait with
 * WaitForScriptManager set; queued primaries mute the secondaries. When a head finishes, its
 * callback removes it, drops invalid successors and resumes the next entry through
 * ContinueActions. Global variables are indexed by name in OnEndCreate and read through GetValue.
 */
namespace Seltalia.Server.Scripting
{
    using System;
    using System.Collections.Generic;
    using Seltalia.Shared;

    public class ScriptManager : IComponent, IComponentCreationCallback, IValidatableObject
    {
        [Persist]
        [ExpectedSceneChanged]
        private IScriptVariable[] globalVariables;

        /// <summary>
        /// Rebuilt from globalVariables in every OnEndCreate; when no globals are defined it is an
        /// empty dictionary, not null.
        /// </summary>
        [NoPersist]
        [Hidden]
        public Dictionary<string, IScriptVariable> aGlobalScriptVariables;

        /// <summary>
        /// The one idle activity currently playing unmuted, or null when there is none.
        /// </summary>
        [Persist]
        [Hidden]
        private ScriptActivity idleScriptRunning;

        /// <summary>
        /// Index 0 is the running activity; later entries wait until it finishes.
        /// </summary>
        [Persist]
        [Hidden]
        private List<ScriptActivity> secondaryScriptQueue = new List<ScriptActivity>();

        [Persist]
        [Hidden]
        private List<ScriptActivity> primaryScriptQueue = new List<ScriptActivity>();

        public Entity Entity
        {
            get;
            private set;
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (this.globalVariables != null)
            {
                this.aGlobalScriptVariables = new Dictionary<string, IScriptVariable>(this.globalVariables.Length);
                foreach (var variable in this.globalVariables)
                {
                    string name = variable.GetName();
                    // Unnamed variables are skipped, so GetValue cannot find them.
                    if (name == null)
                    {
                        continue;
                    }

                    // A duplicate name trips the assert; if execution continues, Dictionary.Add
                    // then throws ArgumentException for that key.
                    this.Assert(!this.aGlobalScriptVariables.ContainsKey(name), "duplicate variable name: {0}", name);
                    this.aGlobalScriptVariables.Add(name, variable);
                }
            }
            else
            {
                this.aGlobalScriptVariables = new Dictionary<string, IScriptVariable>();
            }
        } 

        private void AddToQueue(ScriptActivity activity, List<ScriptActivity> queue, System.Action callback)
        {
            // An empty queue means nothing of this priority is running, so the activity becomes
            // the head. Only the head of a queue holds the finish callback.
            if (queue.Count == 0)
            {
                // No Script is currently running, so we start. 
                queue.Add(activity);
                activity.ScriptActivityFinished.Register(callback);
            }
            else
            {
                // The activity is marked as waiting; OnScriptFinished clears the flag when it
                // reaches the head.
                activity.WaitForScriptManager = true;

                // We trying to keep the Global Sequence so we search for other scripts with the same questmarker and insert it after the last found.
                int lastSameQuestMarkerScript = -1;
                if (!string.IsNullOrEmpty(activity.Parent.QuestMarker))
                {
                    // Finds the end of the first contiguous run of entries with the same marker,
                    // compared case-insensitively, and stops at the first mismatch after that run.
                    // Example: for a queue [A:m1, B:m2, C:m2, D:m3, E:m2] and a new m2 activity,
                    // the loop gives index 2, so the activity goes in at 3, before D.
                    for (int i = 0; i < queue.Count; i++)
                    {
                        if (activity.Parent.QuestMarker.EqualsIgnoreCase(queue[i].Parent.QuestMarker))
                        {
                            lastSameQuestMarkerScript = i;
                        }
                        else if (lastSameQuestMarkerScript != -1)
                        {
                            break;
                        }
                    }
                }

                // When the run ends at the last entry, inserting at that index plus one is the
                // same as appending, so the else branch handles it; an empty marker or no match
                // also appends.
                if (lastSameQuestMarkerScript >= 0 && lastSameQuestMarkerScript + 1 < queue.Count)
                {
                    Logging.ScriptInfo(activity, "Insert script to waiting queue at pos: {0} (waiting for activity: {1} of script: {2})", lastSameQuestMarkerScript + 1, queue[lastSameQuestMarkerScript], queue[lastSameQuestMarkerScript].Parent);
                    queue.Insert(lastSameQuestMarkerScript + 1, activity);
                }
                else
                {
                    Logging.ScriptInfo(activity, "Adding script to waiting queue at the end: {0} (waiting for activity: {1} of script: {2})", queue.Count, queue[queue.Count - 1], queue[queue.Count - 1].Parent);
                    queue.Add(activity);
                }
            }
        }

        public void AddPriorityScript(ScriptActivity activity)
        {
            // An activity may be submitted once; it must be neither the idle activity nor in
            // either queue.
            this.Assert(this.idleScriptRunning != activity && !this.secondaryScriptQueue.Contains(activity) && !this.primaryScriptQueue.Contains(activity), "AddPriorityScript called for an activity we already have in our waiting list: {0}", activity);

            // None-priority scripts are not managed here; the call fails and the activity is left
            // unchanged.
            if (activity.Parent.Priority == ScriptContainer.ScriptPriority.None)
            {
                Logging.Fail(activity, "You may not call ScriptManager.AddPriorityScript for an None-priority script...");
                return;
            }

            if (activity.Parent.Priority == ScriptContainer.ScriptPriority.Idle)
            {
                // An idle script never queues: if anything else is running or waiting, it is only
                // muted and not tracked.
                if (this.idleScriptRunning != null || this.secondaryScriptQueue.Count > 0 || this.primaryScriptQueue.Count > 0)
                {
                    activity.IsMute = true;
                }
                else
                {
                    this.idleScriptRunning = activity;
                    // OnIdleFinished clears the idle slot when this activity finishes.
                    activity.ScriptActivityFinished.Register(this.OnIdleFinished);
                }
            }
            else
            {
                // Any higher-priority script pre-empts the idle one. The idle activity is muted
                // and forgotten, and its callback is removed so that its later finish cannot clear
                // a newer idle slot.
                if (this.idleScriptRunning != null)
                {
                    this.idleScriptRunning.IsMute = true;
                    this.idleScriptRunning.ScriptActivityFinished.Unregister(this.OnIdleFinished);
                    this.idleScriptRunning = null;
                }

                if (activity.Parent.Priority == ScriptContainer.ScriptPriority.Secondary)
                {
                    // A secondary activity starts muted while any primary activity is running or
                    // waiting.
                    activity.IsMute = this.primaryScriptQueue.Count > 0;
                    this.AddToQueue(activity, this.secondaryScriptQueue, this.OnSecondaryFinished);
                }
                else if (activity.Parent.Priority == ScriptContainer.ScriptPriority.Primary)
                {
                    // Only the first primary mutes the secondaries already queued; while primaries
                    // remain queued, new secondaries are muted by the check above.
                    if (this.primaryScriptQueue.Count == 0)
                    {
                        foreach (var secondaryActivity in this.secondaryScriptQueue)
                        {
                            secondaryActivity.IsMute = true;
                        }
                    }

                    this.AddToQueue(activity, this.primaryScriptQueue, this.OnPrimaryFinished);
                }
            }
        }

        private void OnScriptFinished(List<ScriptActivity> queue, System.Action callback)
        {
            // Handles the finish of the head of a queue, so the queue must contain at least one
            // entry.
            this.Assert(queue.Count > 0, "OnScriptFinished called but there is no script in our queue...");
            if (queue.Count == 0)
            {
                return;
            }

            Logging.ScriptInfo(queue[0], "ScriptManager.OnScriptFinished: {0}", queue[0]);

            // The callback is unregistered before removal, so the finished activity no longer
            // reaches this manager.
            queue[0].ScriptActivityFinished.Unregister(callback);
            queue.RemoveAt(0);
            // Waiting entries that are no longer valid are discarded without ever being resumed.
            while (queue.Count > 0 && !queue[0].IsValid())
            {
                queue.RemoveAt(0);
            }

            if (queue.Count > 0)
            {
                Logging.ScriptInfo(queue[0], "ScriptManager, start next waiting script: {0} (script: {1})", queue[0], queue[0].Parent);
                // Every entry behind the head entered through the waiting branch of AddToQueue, so
                // the flag is expected to be set.
                this.Assert(queue[0].WaitForScriptManager, "activity in queue but WaitForScriptManager is not set: {0} (script: {1})", queue[0], queue[0].Parent);
                queue[0].WaitForScriptManager = false;
                // The new head is registered before ContinueActions is raised, so a finish during
                // that raise still reaches the callback.
                queue[0].ScriptActivityFinished.Register(callback);
                queue[0].ContinueActions.Raise();
            }
        }

        private void OnIdleFinished()
        {
            // Only reached while the idle activity is still tracked, because pre-emption
            // unregisters this handler.
            this.idleScriptRunning = null;
        }

        private void OnSecondaryFinished()
        {
            // Passes itself as the callback, so the same handler is unregistered from the old head
            // and registered on the next one.
            this.OnScriptFinished(this.secondaryScriptQueue, this.OnSecondaryFinished);
        }

        private void OnPrimaryFinished()
        {
            this.OnScriptFinished(this.primaryScriptQueue, this.OnPrimaryFinished);
        }

        /// <summary>
        /// Resolves a global variable by name and returns its raw value as T. A null name, an
        /// unknown name or a wrong type each reports the problem and returns default(T).
        /// </summary>
        public T GetValue<T>(string name)
        {
            if (name == null)
            {
                Logging.Fail(this, "Missing name for variable of type {0}", typeof(T));
                return default(T);
            }

            IScriptVariable var;

            this.aGlobalScriptVariables.TryGetValue(name, out var);

            this.Assert(var != null, "Unknown GlobalScriptVariable: \"{0}\"", name);
            if (var == null)
            {
                return default(T);
            }

            // Accepts the variable if its runtime type is ScriptVariable<T> or derives from it.
            // Example: GetValue<int> on a variable stored as ScriptVariable<float> reports a
            // mismatch and returns 0.
            if (typeof(ScriptVariable<T>).IsAssignableFrom(var.GetType()))
            {
                return ((ScriptVariable<T>)var).GetRawValue();
            }

            this.Fail("Type mismatch for GlobalScriptVariable: \"{0}\" ({1} is not {2})", name, var.GetType(), typeof(ScriptVariable<T>));
            return default(T);
        }
    }
}
