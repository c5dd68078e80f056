/*
 * Two classes follow one pattern for four members, a float and a string in each class. Every
 * member has Entity and IComponent overloads that assert, return on null input and forward the
 * entity ID. A private method then calls NOMServer.Instance.SetDirty with the value's type and a
 * fixed number unique to that member.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_BringCurrency
    {
        public static void Carrying(Entity entity, float newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Carrying");
            if (entity == null) return;
            Carrying(entity.Id, newValue);
        }

        public static void Carrying(IComponent comp, float newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Carrying");
            if (comp == null || comp.Entity == null) return;
            Carrying(comp.Entity.Id, newValue);
        }

        private static void Carrying(int entityId, float newValue)
        {
            NOMServer.Instance.SetDirty<float>(entityId, 55026, newValue);
        }

        public static void CarryType(Entity entity, string newValue)
        {
            // Only the entity is checked; a null or empty string value is passed through as given.
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CarryType");
            if (entity == null) return;
            CarryType(entity.Id, newValue);
        }

        public static void CarryType(IComponent comp, string newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CarryType");
            if (comp == null || comp.Entity == null) return;
            CarryType(comp.Entity.Id, newValue);
        }

        private static void CarryType(int entityId, string newValue)
        {
            NOMServer.Instance.SetDirty<string>(entityId, 42570, newValue);
        }
    }

    /// <summary>
    /// A separate class built the same way, with its own fixed numbers, so its members never share
    /// a number with those of the class above.
    /// </summary>
    public class Dirty_BringCurrencyBackToRoom
    {
        public static void CarriedAmount(Entity entity, float newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CarriedAmount");
            if (entity == null) return;
            CarriedAmount(entity.Id, newValue);
        }

        public static void CarriedAmount(IComponent comp, float newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CarriedAmount");
            if (comp == null || comp.Entity == null) return;
            CarriedAmount(comp.Entity.Id, newValue);
        }

        private static void CarriedAmount(int entityId, float newValue)
        {
            // The float type argument must match CarriedAmount's parameter type.
            NOMServer.Instance.SetDirty<float>(entityId, 64532, newValue);
        }

        public static void CarryResourceType(Entity entity, string newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CarryResourceType");
            if (entity == null) return;
            CarryResourceType(entity.Id, newValue);
        }

        public static void CarryResourceType(IComponent comp, string newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CarryResourceType");
            if (comp == null || comp.Entity == null) return;
            CarryResourceType(comp.Entity.Id, newValue);
        }

        private static void CarryResourceType(int entityId, string newValue)
        {
            // The string type argument matches CarryResourceType's parameter, as in CarryType
            // above.
            NOMServer.Instance.SetDirty<string>(entityId, 19541, newValue);
        }
    }
}
