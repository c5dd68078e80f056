/*
 * Holds one script: its triggers, an ordered list of conditions, its actions and its local
 * variables. Enabling the script runs Init, which builds a fresh variable container and hands each
 * trigger this object as its target, while disabling it runs DeInit on the triggers. When a
 * trigger fires, DoTrigger stores the trigger variables, checks the conditions in order and, if
 * all of them pass, creates a ScriptActivity entity. That activity is tracked in activities until
 * OnScriptActivityFinished removes it and raises ScriptActivityFinishedEvent. The priority and
 * quest marker are read by ScriptManager to queue activities.
 */
namespace Seltalia.Server.Scripting
{
    using System;
    using System.Collections.Generic;
    using Seltalia.Server.Scripting.Action;
    using Seltalia.Server.Scripting.Condition;
    using Seltalia.Server.Scripting.Trigger;
    using Seltalia.Shared;
    using SeltaliaAsync.Evil;

    public class ScriptContainer 
        : IDisposable, IComponent, IComponentCreationCallback, IComponentEntityPriorized, IScriptTriggerTarget, IValidatableObject
    {
        /// <summary>
        /// Declaration order matters: IsNonIdleDialogPlaying tests for a value greater than Idle,
        /// so Secondary and Primary count as non-idle, and None and Idle do not.
        /// </summary>
        public enum ScriptPriority
        {
            None, 

            Idle,

            Secondary,

            Primary
        }
        
        [Persist]
        private ScriptPriority priority;

        [Persist]
        private string questMarker;

        /// <summary>
        /// When true, the first activity started by DoTrigger disables the container, which
        /// deinitialises its triggers so the script cannot fire again until it is re-enabled.
        /// </summary>
        [Persist]
        [Constant]
        private bool PlayOnlyOnce;

        [Persist]
        [Constant]
        private IScriptVariable[] localVariables;

        /// <summary>
        /// Replaced on every Init; DoTrigger writes the current trigger variables into it before
        /// any condition reads it.
        /// </summary>
        [Persist]
        [HiddenCompletely]
        private ScriptVariableContainer variableContainer;

        [Persist]
        [Constant]
        private ScriptTrigger[] triggers;

        [Persist]
        [Constant]
        private ScriptCondition[] conditions;

        [Persist]
        [Constant]
        [AllowChildSceneView]
        private ScriptAction[] actions;

        /// <summary>
        /// Defaults to true. At runtime, change it through the Enabled setter so that Init and
        /// DeInit run.
        /// </summary>
        [Persist]
        private bool enabled = true;

        /// <summary>
        /// Activities started by this container that have not finished yet; the set is created in
        /// OnEndCreate only for newly created entities.
        /// </summary>
        [Persist]
        [Hidden]
        private HashSet<ScriptActivity> activities;

        [Persist]
        public int ScriptActionStarted = -1;

        [Persist] 
        public int ScriptActionFinished = -1;
        
        public Entity Entity
        {
            get;
            private set;
        }

        public EntityCreationPriority EntityConstructionPriority
        {
            get
            {
                return EntityCreationPriority.ScriptContainer;
            }
        }

        public IComponent LoggingContext
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Scans every ScriptActivity in the world, not only those of this container, and returns
        /// true at the first one whose script has Secondary or Primary priority.
        /// </summary>
        public static bool IsNonIdleDialogPlaying()
        {
            foreach (var script in World.CmpList<ScriptActivity>())
            {
                if (script.Parent.priority > ScriptPriority.Idle)
                {
                    return true;
                }
            }

            return false;
        }

        public ScriptPriority Priority
        {
            get
            {
                return this.priority;
            }
        }

        public string QuestMarker
        {
            get
            {
                return this.questMarker;
            }
        }

        /// <summary>
        /// Set when any activity of this container finishes, and never cleared in this class.
        /// </summary>
        [Persist]
        public bool HasEverFinished
        {
            get;
            private set;
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                // Only a real change calls Init or DeInit, so assigning the same value twice does
                // not initialise the triggers twice.
                if (this.enabled != value)
                {
                    this.enabled = value;
                    if (this.enabled)
                    {
                        this.Init();
                    }
                    else
                    {
                        this.DeInit();
                    }
                }
            }
        }

        public bool HasRunningActivity
        {
            get
            {
                return this.activities.Count > 0;
            }
        }

        public ScriptVariableContainer VariableContainer
        {
            get
            {
                return this.variableContainer;
            }
        }

        public ScriptAction[] Actions
        {
            get
            {
                return this.actions;
            }
        }

        public void OnEndCreate(bool isNewCreated)
        {
            // Only a fresh creation spawns the template children, starts with an empty activity
            // set and initialises the triggers; other calls leave all of these untouched.
            if (isNewCreated)
            {
                foreach (var template in this.Entity.Template.Childs)
                {
                    var child = this.Entity.BeginCreateChild(template, true);
                    World.EndCreate(child);
                }

                // Created before Init, so the set exists by the time any DoTrigger adds to it.
                this.activities = new HashSet<ScriptActivity>();

                if (this.Enabled)
                {
                    this.Init();
                }
            }
        }

        public void Dispose()
        {
            // Goes through the setter, so the triggers are deinitialised if the container was
            // enabled.
            this.Enabled = false;

            // Running activities must have finished before the container is disposed, except while
            // the world is shutting down.
            this.Assert(
                World.IsShuttingDown || this.activities.Count == 0, 
                "You may not delete a ScriptContainer if it has running Activities: {0}", 
                this.Entity);
        }

        private void Init()
        {
            ScriptDebugger.ContainerInit(this);
            Logging.Assert(this.Enabled);

            // Built before the triggers are initialised, because ScriptDebugger.TriggerInit
            // reaches this container through trigger.Parent.VariableContainer.
            this.variableContainer = new ScriptVariableContainer(this, this.localVariables);

            // A container without triggers is accepted; it only runs when DoTrigger is called on
            // it directly.
            if (this.triggers != null)
            {
                foreach (var trigger in this.triggers)
                {
                    trigger.Init(this);
                }
            }
        }

        private void DeInit()
        {
            ScriptDebugger.ContainerDeInit(this);
            Logging.Assert(!this.Enabled);
            if (this.triggers != null)
            {
                foreach (var trigger in this.triggers)
                {
                    trigger.DeInit();
                }
            }
        }

        private bool IsOurTrigger(ScriptTrigger trigger)
        {
            foreach (var ourTrigger in this.triggers)
            {
                if (ourTrigger == trigger)
                {
                    return true;
                }
            }

            return false;
        }

        public void DoTrigger(IScriptVariable[] triggerVariables)
        {
            // Disabled containers ignore triggers, including any that fire after PlayOnlyOnce has
            // switched the container off.
            if (!this.Enabled)
            {
                return;
            }

            // Asserts the state already checked above.
            Logging.Assert(this.Enabled);

            // The trigger variables are stored first, so the conditions evaluate against the
            // values of this firing.
            this.variableContainer.SetTriggerVariables(triggerVariables);

            if (this.conditions != null)
            {
                // Conditions are ANDed with short-circuit: the first false one returns, so later
                // conditions are neither evaluated nor reported to the debugger. Example: for
                // results [true, false, true], only the first two conditions run.
                foreach (var condition in this.conditions)
                {
                    bool condResult = condition.CheckCondition(this.variableContainer);
                    ScriptDebugger.ConditionCheckCondition(condition, condResult, this);
                    if (!condResult)
                    {
                        return;
                    }
                }
            }

            {
                // Each activity lives on its own new entity, which also carries a Brain component.
                var actionEntity = World.BeginCreate(typeof(ScriptActivity), typeof(Brain));
                var activity = actionEntity.Cmp<ScriptActivity>();
                activity.Init(this);

                // The activity is added to the set before EndCreate, so it is already tracked
                // while its entity finishes creation.
                this.activities.Add(activity);
                World.EndCreate(actionEntity);

                // Disabling here leaves the activity just created running; only later triggers are
                // blocked.
                if (this.PlayOnlyOnce)
                {
                    this.Enabled = false;
                }
            }
        }

        public EventRegistrar ScriptActivityFinishedEvent
        {
            get
            {
                // Each access builds a new registrar bound to this container and the event name.
                return new Shared.EventRegistrar(
                    this, "ScriptActivityFinishedEvent");
            }
        }

        public void OnScriptActivityFinished(ScriptActivity activity)
        {
            // Each activity may be reported once; a second report, or a report for an activity
            // created elsewhere, trips the assert.
            this.Assert(
                this.activities.Contains(activity), 
                "OnScriptActivityFinished called for a ScripActivity we haven't created or is already finished and therefore removed from our list: {0} (Activity: {1})", 
                this, 
                activity);

            // State is updated before the event is raised, so handlers see HasEverFinished as true
            // and HasRunningActivity already reflecting the removal.
            this.HasEverFinished = true;

            this.activities.Remove(activity);

            this.ScriptActivityFinishedEvent.Raise();
        }

        public override string ToString()
        {
            return this.Entity.ToString();
        }
    }
}
