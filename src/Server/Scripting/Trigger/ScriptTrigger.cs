/*
 * Base for script triggers. Init records the target, such as a ScriptContainer, and logs; DeInit
 * only logs. Subclasses call DoTrigger to log the firing and forward their variables to the
 * target's DoTrigger.
 */
namespace Seltalia.Server.Scripting.Trigger
{
    using Seltalia.Shared;

    public abstract class ScriptTrigger : Logging, IValidatableObject
    {
        /// <summary>
        /// Logging under the trigger's own name, e.g. Context.Fail(ctx, fmt, args).
        /// </summary>
        protected class Context : Logging
        {
        }

        [Persist]
        [Hidden]
        public IScriptTriggerTarget Parent
        {
            get;
            private set;
        }

        public virtual void Init(IScriptTriggerTarget parent)
        {
            // Parent is set before the debug hook runs, because ScriptDebugger.TriggerInit reaches
            // the container through it.
            this.Parent = parent;
            ScriptDebugger.TriggerInit(this);
        }

        public virtual void DeInit()
        {
            ScriptDebugger.TriggerDeInit(this);
        }

        protected void DoTrigger(params IScriptVariable[] variables)
        {
            ScriptDebugger.TriggerDoTrigger(this, variables);
            // The same variables go to the target, which for a ScriptContainer stores them before
            // checking conditions.
            this.Parent.DoTrigger(variables);
        }
    }
}
