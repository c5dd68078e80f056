/*
 * Registers a single debugger component in a static field and offers static hooks that script
 * containers, triggers, conditions, activities and actions call at lifecycle points. Each hook
 * only writes a log line: ScriptInfo for container and activity start and end, and ScriptDebug for
 * triggers, conditions and actions. The hooks never read the static instance, so they log whether
 * or not a debugger component exists.
 */
namespace Seltalia.Server.Scripting
{
    using System;
    using Seltalia.Server.Scripting.Action;
    using Seltalia.Server.Scripting.Condition;
    using Seltalia.Server.Scripting.Trigger;
    using Seltalia.Shared;

    public class ScriptDebugger 
        : IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
    {
        private static ScriptDebugger instance;

        public Entity Entity
        {
            get;
            private set;
        }

        public void OnEndCreate(bool isNewCreated)
        {
            // A second debugger created while one is registered trips this assert, and it still
            // replaces the stored instance.
            this.Assert(instance == null, "We should create a ScriptDebugger but its instance is already set");
            instance = this;
        }

        public void Dispose()
        {
            // Clears the field only after asserting that this component is the one registered.
            this.Assert(instance == this, "We should destroy a ScriptDebugger but we're not set as its instance");
            instance = null;
        }

        public static void ContainerInit(ScriptContainer container)
        {
            container.ScriptInfo("ScriptContainer.Init");
        }

        public static void ContainerDeInit(ScriptContainer container)
        {
            container.ScriptInfo("ScriptContainer.DeInit");
        }

        public static void TriggerInit(ScriptTrigger trigger)
        {
            // The owning ScriptContainer is reached through the trigger target and its variable
            // container, so this needs Parent to be set and a variable container to exist.
            var container = trigger.Parent.VariableContainer.Parent;
            container.ScriptDebug("Trigger.Init: {0}", trigger.GetType().Name);
        }

        public static void TriggerDeInit(ScriptTrigger trigger)
        {
            var container = trigger.Parent.VariableContainer.Parent;
            container.ScriptDebug("Trigger.DeInit {0}", trigger.GetType().Name);
        }

        public static void TriggerDoTrigger(ScriptTrigger trigger, params IScriptVariable[] variables)
        {
            var container = trigger.Parent.VariableContainer.Parent;
            // The trigger variables are accepted but not written to the log.
            container.ScriptDebug("Trigger.DoTrigger {0}", trigger.GetType().Name);
        }

        public static void ConditionCheckCondition(ScriptCondition condition, bool condResult, ScriptContainer container)
        {
            container.ScriptDebug("Condition: {0} result: {1}", condition.GetType().Name, condResult);
        }

        public static void ActivityInit(ScriptActivity activity)
        {
            // The activity entity id lets lines from different activities of the same script be
            // told apart.
            activity.ScriptInfo("Activity.Init: {0} (Activity EntityId: {1})", activity.GetType().Name, activity.Entity.Id);
        }

        public static void ActivityOnPop(ScriptActivity activity)
        {
            activity.ScriptInfo("Activity.Dispose: {0} (Activity EntityId: {1})", activity.GetType().Name, activity.Entity.Id);
        }

        public static void ActionPerform(ScriptAction action, ScriptActivity activity)
        {
            // Logged against the activity's parent script, which ties each action line to the
            // activity id.
            activity.Parent.ScriptDebug("Action.Perform: {0} (Activity EntityId: {1})", action.GetType().Name, activity.Entity.Id);
        }
    }
}
