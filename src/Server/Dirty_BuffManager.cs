/*
 * Marks either of two List<Buff> members of an entity as changed. Each has Entity and IComponent
 * overloads that return on null and forward the entity ID to a private method calling
 * NOMServer.Instance.SetDirty<List<Buff>>.
 */
using System.Collections.Generic;
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_BuffManager
    {
        public static void AppliedBuffs(Entity entity, List<Buff> newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: AppliedBuffs");
            if (entity == null) return;
            AppliedBuffs(entity.Id, newValue);
        }

        public static void AppliedBuffs(IComponent comp, List<Buff> newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: AppliedBuffs");
            if (comp == null || comp.Entity == null) return;
            AppliedBuffs(comp.Entity.Id, newValue);
        }

        private static void AppliedBuffs(int entityId, List<Buff> newValue)
        {
            // AppliedBuffs and SuppressedBuffs share the same type argument, so only the fixed
            // number separates them.
            NOMServer.Instance.SetDirty<List<Buff>>(entityId, 45527, newValue);
        }

        public static void SuppressedBuffs(Entity entity, List<Buff> newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: SuppressedBuffs");
            if (entity == null) return;
            SuppressedBuffs(entity.Id, newValue);
        }

        public static void SuppressedBuffs(IComponent comp, List<Buff> newValue)
        {
            // The list argument is not checked; only the component and its Entity must be
            // non-null.
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: SuppressedBuffs");
            if (comp == null || comp.Entity == null) return;
            SuppressedBuffs(comp.Entity.Id, newValue);
        }

        private static void SuppressedBuffs(int entityId, List<Buff> newValue)
        {
            // The list reference is handed to SetDirty as received.
            NOMServer.Instance.SetDirty<List<Buff>>(entityId, 35448, newValue);
        }
    }
}
