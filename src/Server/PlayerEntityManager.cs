/*
 * Keeps one live instance that maps each owner to its player entity, found through the PlayerStats
 * components in the world. OnEndCreate registers the instance and Dispose clears it, so
 * GetPlayerEntity can only answer between those two calls. The first lookup builds a cache array,
 * and every lookup then indexes it by the owner's integer value.
 */
using Seltalia.Shared;
using UnityEngine;


namespace Seltalia.Server
{
    public class PlayerEntityManager : System.IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
    {
        #region IComponent
        public Entity Entity { get; private set; }
        public void OnEndCreate(bool isNewCreated)
        {
            LoggingBase<IComponent>.Assert(this, instance == null, "You may not create PlayerEntityManager twice!");
            instance = this;
        }

        #endregion

        #region IDisposable
        public void Dispose()
        {
            LoggingBase<IComponent>.Assert(this, instance == this, "PlayerEntityManager.instance is set but it's not us!");
            instance = null;
        }
        #endregion

        #region Singleton
        /// <summary>
        /// Static slot set in OnEndCreate and cleared in Dispose; both steps assert, so a second
        /// live manager is reported instead of quietly replacing the first.
        /// </summary>
        static PlayerEntityManager instance = null;
        #endregion

        [System.NonSerialized]
        Entity[] playerEntitiesCache = null;

        public static Entity GetPlayerEntity(OwnerEn owner)
        {
            return GetPlayerEntity(owner, true);
        }

        public static Entity GetPlayerEntity(OwnerEn owner, bool assertOnMissing)
        {
            LoggingBase<IComponent>.Assert(instance != null, "PlayerEntityManager.GetPlayerEntity() called but it is no initialized yet!");
            // After the failed assert, callers receive null instead of an exception.
            if (instance == null)
                return null;

            // (Re-)Build Cache if we don't have it anymore
            if (instance.playerEntitiesCache == null || instance.playerEntitiesCache.Length == 0)
            {
                OwnerEn[] ownerValues = Enum<OwnerEn>.GetValues();
                // One slot per owner value, indexed by the enum's integer value; e.g. with four
                // owner values the slots are 0 to 3. Owners without a PlayerStats entity keep a
                // null slot.
                instance.playerEntitiesCache = new Entity[ownerValues.Length];
                foreach (PlayerStats ps in World.CmpList<PlayerStats>())
                {
                    instance.playerEntitiesCache[(int)ps.Entity.Owner] = ps.Entity;
                }
            }

            // With assertOnMissing false a null slot is returned without complaint; the
            // one-argument overload passes true.
            LoggingBase<IComponent>.Assert(!assertOnMissing || instance.playerEntitiesCache[(int)owner] != null, "PlayerEntityManager.GetPlayerEntity({0}): unknown owner: {0}", owner);
            return instance.playerEntitiesCache[(int)owner];
        }
    }
}
