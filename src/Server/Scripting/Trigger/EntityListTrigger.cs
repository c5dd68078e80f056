/*
 * Keeps a subclass in step with an entity list variable. At Init each listed non-null entity is
 * handed to InitEntity. While the list is not constant, later additions and removals reach
 * OnEntityListChanged. An any-unit list follows global unit creation and destruction, while other
 * lists follow their own change event. DeInit drops these subscriptions first and then hands the
 * entities listed at that moment to DeInitEntity.
 */
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    public abstract class EntityListTrigger : ScriptTrigger
    {
        /// <summary>
        /// When this is null, Init and DeInit skip all work and the subclass hooks are never
        /// called.
        /// </summary>
        [Persist, NoAllowNull]
        private EntityListVariable units;

        protected abstract void InitEntity(Entity entity);
        protected abstract void DeInitEntity(Entity entity);
        protected abstract void OnEntityListChanged(Entity entity, bool added);

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            if (units != null)
            {
                foreach (Entity entity in units.GetEntityList(Parent.VariableContainer))
                    if (entity != null)
                        InitEntity(entity);

                // A constant list is never subscribed to, so OnEntityListChanged is never called
                // for it and only InitEntity and DeInitEntity run.
                if (!units.IsConstant)
                {
                    if (units is AnyUnitListVariable)
                    {
                        Unit.Created.Register(OnUnitCreated);
                        Unit.Destroyed.Register(OnUnitDestroyed);
                    }
                    else
                    {
                        units.EntityListChanged(Parent.VariableContainer).Register(OnEntityListChanged);
                    }
                }
            }
        }

        public override void DeInit()
        {
            if (units != null)
            {
                if (!units.IsConstant)
                {
                    if (units is AnyUnitListVariable)
                    {
                        Unit.Created.Unregister(OnUnitCreated);
                        Unit.Destroyed.Unregister(OnUnitDestroyed);
                    }
                    else
                    {
                        units.EntityListChanged(Parent.VariableContainer).Unregister(OnEntityListChanged);
                    }
                }
                // Runs after unsubscribing, so the entities are torn down with no change handler
                // still registered.
                foreach (Entity entity in units.GetEntityList(Parent.VariableContainer))
                    if (entity != null)
                        DeInitEntity(entity);
            }
            base.DeInit();
        }

        /// <summary>
        /// Turns a global unit creation into an addition of that unit's entity. OnUnitDestroyed
        /// turns a destruction into a removal in the same way.
        /// </summary>
        void OnUnitCreated(Unit sender)
        {
            OnEntityListChanged(sender.Entity, true);
        }

        void OnUnitDestroyed(Unit sender)
        {
            OnEntityListChanged(sender.Entity, false);
        }
    }
}
