/*
 * Looks up a per-player component by owner: each lookup asks PlayerEntityManager for the owner's
 * entity and returns that entity's component of the requested type, either generically or by
 * runtime Type. ManagerComponent<T> subclasses get a static GetInstance that forwards to the
 * generic helper. When assertOnMissing is false the asserts are skipped, and a missing player
 * yields default or null.
 */
using System;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Server;

namespace Seltalia.Server
{
    class ManagerComponentHelper
    {
        public static T GetInstance<T>( OwnerEn owner) where T : IComponent
        {
            // Defaults to asserting on an invalid owner, a missing player or a missing component.
            return GetInstance<T>(owner, true);
        }
        public static T GetInstance<T>(OwnerEn owner, bool assertOnMissing) where T : IComponent
        {
            LoggingBase<IComponent>.Assert(!assertOnMissing || owner!=OwnerEn.Invalid, "Try to get a {0} manager component from invalid owner." , typeof(T).Name);

            Entity entity = PlayerEntityManager.GetPlayerEntity(owner, assertOnMissing);
            LoggingBase<IComponent>.Assert( !assertOnMissing || entity!=null, "Try to get a {0} manager from an missing player {1}", typeof(T).Name, owner);
            // This check runs whatever assertOnMissing is, so a missing player returns default(T)
            // rather than calling Cmp on null.
            if (entity == null)
                return default(T);

            LoggingBase<IComponent>.Assert(!assertOnMissing || entity.Has<T>(), "Try to get a {0} manager from player {1}", typeof(T).Name, owner);
            
            return entity.Cmp<T>();
        }
        public static IComponent GetInstance(OwnerEn owner, Type type, bool assertOnMissing = true)
        {
            LoggingBase<IComponent>.Assert(!assertOnMissing || owner != OwnerEn.Invalid, "Try to get a {0} manager component from invalid owner.", type.Name);

            Entity entity = PlayerEntityManager.GetPlayerEntity(owner, assertOnMissing);
            LoggingBase<IComponent>.Assert(!assertOnMissing || entity != null, "Try to get a {0} manager from an missing player {1}", type.Name, owner);
            if (entity == null)
                return null;

            LoggingBase<IComponent>.Assert(!assertOnMissing || entity.Has(type), "Try to get a {0} manager from player {1}", type.Name, owner);

            return entity.Cmp( type);
        }
    }

    /// <summary>
    /// The self-referencing constraint lets the static GetInstance return the concrete subclass
    /// type.
    /// </summary>
    public class ManagerComponent<T> : Logging, IComponent
        where T : ManagerComponent<T>
        
    {
        public Entity Entity { get; private set; }

        /// <summary>
        /// The player this manager belongs to.
        /// </summary>
        public OwnerEn Owner
        {
            // Requires Entity to be set before Owner is read.
            get { return Entity.Owner; }
        }

        public static T GetInstance(OwnerEn owner, bool assertOnMissing = true)
        {
            return ManagerComponentHelper.GetInstance<T>(owner, assertOnMissing);
        }
    }
}
