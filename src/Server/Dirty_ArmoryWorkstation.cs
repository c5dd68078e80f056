/*
 * Three members, one bool and two ints, each get the same trio of methods: an Entity overload, an
 * IComponent overload and a private overload taking the entity ID. The public overloads assert,
 * return early on null input and forward only the ID, so the private one never sees a null. It
 * calls NOMServer.Instance.SetDirty with the value and a fixed number that differs per member.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_ArmoryWorkstation
    {
        public static void HasReadyToFetchCurrency(Entity entity, bool newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: HasReadyToFetchCurrency");
            if (entity == null) return;
            HasReadyToFetchCurrency(entity.Id, newValue);
        }

        public static void HasReadyToFetchCurrency(IComponent comp, bool newValue)
        {
            // Both the component and its Entity must be non-null, since only comp.Entity.Id is
            // forwarded and the component itself is not passed on.
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: HasReadyToFetchCurrency");
            if (comp == null || comp.Entity == null) return;
            HasReadyToFetchCurrency(comp.Entity.Id, newValue);
        }

        private static void HasReadyToFetchCurrency(int entityId, bool newValue)
        {
            NOMServer.Instance.SetDirty<bool>(entityId, 13858, newValue);
        }

        public static void UiPriority(Entity entity, int newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: UiPriority");
            if (entity == null) return;
            UiPriority(entity.Id, newValue);
        }

        public static void UiPriority(IComponent comp, int newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: UiPriority");
            if (comp == null || comp.Entity == null) return;
            UiPriority(comp.Entity.Id, newValue);
        }

        private static void UiPriority(int entityId, int newValue)
        {
            // UiPriority and MaxWorkingUnits both use int as the type argument and are told apart
            // only by the fixed number passed.
            NOMServer.Instance.SetDirty<int>(entityId, 26141, newValue);
        }

        public static void MaxWorkingUnits(Entity entity, int newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: MaxWorkingUnits");
            if (entity == null) return;
            MaxWorkingUnits(entity.Id, newValue);
        }

        public static void MaxWorkingUnits(IComponent comp, int newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: MaxWorkingUnits");
            if (comp == null || comp.Entity == null) return;
            MaxWorkingUnits(comp.Entity.Id, newValue);
        }

        private static void MaxWorkingUnits(int entityId, int newValue)
        {
            NOMServer.Instance.SetDirty<int>(entityId, 7069, newValue);
        }
    }
}
