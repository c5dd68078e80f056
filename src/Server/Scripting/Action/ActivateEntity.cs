/*
 * Activates one entity taken from a variable. If the entity is null, or if its lifetime is
 * anything other than Inactive, the action only logs a warning through the activity and returns.
 */
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    public class ActivateEntity : ScriptActionImmediate
    {
        [Persist, Constant, NoAllowNull]
        EntityVariable entity;

        public override void Perform(ScriptActivity parent)
        {
            var ent = entity.GetValue(parent);
            if (ent == null)
            {
                parent.Warn("Trying to activate an entity, but it is null.");
                return;
            }
            if (ent.Lifetime != Entity.LifetimeEn.Inactive)
            {
                parent.Warn("Entity to activate '{0}' must be inactive!", ent);
                return;
            }
            World.ActivateEntity(ent);
        }
    }
}
