/*
 * Sends a new Pos for one entity member to NOMServer as changed, reached through an Entity or
 * IComponent overload that stops on null input.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_BounceAsideWhenCreated
    {
        /// <summary>
        /// global:: names the Pos type in the global namespace, so no type called Pos inside the
        /// Seltalia namespaces can be picked up instead.
        /// </summary>
        public static void BounceTargetPosition(Entity entity, global::Pos newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: BounceTargetPosition");
            if (entity == null) return;
            BounceTargetPosition(entity.Id, newValue);
        }

        public static void BounceTargetPosition(IComponent comp, global::Pos newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: BounceTargetPosition");
            if (comp == null || comp.Entity == null) return;
            BounceTargetPosition(comp.Entity.Id, newValue);
        }

        private static void BounceTargetPosition(int entityId, global::Pos newValue)
        {
            NOMServer.Instance.SetDirty<global::Pos>(entityId, 22994, newValue);
        }
    }
}
