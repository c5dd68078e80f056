/*
 * Generic base for per-player manager components: each player's game object carries one T, and
 * static lookups resolve an owner to that component through OwnerClient. Instance caches the local
 * player's manager on first access. The GetInstance overloads look up any owner and by default
 * assert when the owner, the player object or the component is missing.
 */
using System;
using Seltalia.Shared;
using UnityEngine;
using Logging = LoggingBase<UnityEngine.Object>;

namespace Seltalia.Client
{
    /// <summary>
    ///     Base class for a manager component that lives on a player's game object, one per player.
    /// </summary>
    [RequireValidOwner]
    public class ManagerBehaviour<T> : EvilBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// Static in a generic class, so each closed T has its own cache. Because T is constrained
        /// to a Unity object type, the null test in Instance also treats a destroyed manager as
        /// missing and looks it up again.
        /// </summary>
        private static T instanceCache;

        public OwnerEn Owner
        {
            get
            {
                var _reference = GetComponent<EntityReference>();
                return _reference != null ? _reference.Owner : OwnerEn.Invalid;
            }
        }

        public static T Instance
        {
            get
            {
                if (instanceCache == null)
                {
                    instanceCache = GetInstance(OwnerClient.Myself);
                }

                return instanceCache;
            }
        }

        public static bool HasInstance(OwnerEn owner)
        {
            // Unlike GetInstance, this check never asserts and only reports whether the owner's
            // player object holds a T.
            if (owner == OwnerEn.Invalid)
            {
                return false;
            }

            GameObject _playerGO = OwnerClient.GetPlayerGameObject(owner);
            if (_playerGO == null)
            {
                return false;
            }

            return _playerGO.GetComponent<T>() != null;
        }

        public static T GetInstance(OwnerEn owner)
        {
            return GetInstance(null, owner);
        }

        public static T GetInstance(OwnerEn owner, bool assertOnMissing)
        {
            return GetInstance(null, owner, assertOnMissing);
        }

        public static T GetInstance(UnityEngine.Object context, OwnerEn owner)
        {
            return GetInstance(context, owner, true);
        }

        public static T GetInstance(UnityEngine.Object context, OwnerEn owner, bool assertOnMissing)
        {
            // With assertOnMissing false every assertion condition is true, so a failed lookup
            // just returns null without logging.
            Logging.Assert(context, !assertOnMissing || owner != OwnerEn.Invalid, "Try to get a '{0}' manager from invalid owner.", typeof (T).Name);

            GameObject _playerGO = OwnerClient.GetPlayerGameObject(owner);
            Logging.Assert(context, !assertOnMissing || _playerGO, "There is no player object for owner '{0}'", owner);

            if (_playerGO == null)
            {
                return null;
            }

            Logging.Assert(context, !assertOnMissing || _playerGO.GetComponent<T>(), "Player object '{0}' does not have an manager '{1}'.", _playerGO, typeof (T).Name);
            return _playerGO.GetComponent<T>();
        }
    }
}
