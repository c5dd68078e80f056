/*
 * Two members, a float and a bool, can be marked changed on an entity. Each has Entity and
 * IComponent entry points that stop on null, plus a private ID overload that calls
 * NOMServer.Instance.SetDirty with its own fixed number.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_AutoResurrectAtThroneRoom
    {
        public static void WaitUntil(Entity entity, float newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: WaitUntil");
            if (entity == null) return;
            WaitUntil(entity.Id, newValue);
        }

        public static void WaitUntil(IComponent comp, float newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: WaitUntil");
            if (comp == null || comp.Entity == null) return;
            WaitUntil(comp.Entity.Id, newValue);
        }

        private static void WaitUntil(int entityId, float newValue)
        {
            // The float is passed through unchanged; no range or sign check is made here.
            NOMServer.Instance.SetDirty<float>(entityId, 52675, newValue);
        }

        public static void Resurrecting(Entity entity, bool newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Resurrecting");
            if (entity == null) return;
            Resurrecting(entity.Id, newValue);
        }

        public static void Resurrecting(IComponent comp, bool newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Resurrecting");
            if (comp == null || comp.Entity == null) return;
            Resurrecting(comp.Entity.Id, newValue);
        }

        private static void Resurrecting(int entityId, bool newValue)
        {
            // The bool type argument matches Resurrecting's parameter, and the number differs from
            // WaitUntil's.
            NOMServer.Instance.SetDirty<bool>(entityId, 8327, newValue);
        }
    }
}
