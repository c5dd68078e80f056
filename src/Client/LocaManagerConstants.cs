/*
 * Serves localized texts for aspects and hotkey groups through static lookups on whichever
 * component was most recently enabled. Each serialized array is read at the position where the
 * enum value appears in `Enum<T>.GetValues()`.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class LocaManagerConstants : MonoBehaviour
    {
        /// <summary>
        /// Set in `OnEnable` and cleared in `OnDisable`. With several such components, the last one
        /// enabled wins, and disabling any of them clears it.
        /// </summary>
        internal static LocaManagerConstants Instance { get; private set; }

        public enum AspectLocaType
        {
            Title,
            VulnerabilityDesc,
            DamageDesc
        }

        [System.Serializable]
        private struct LocaCollection
        {
            public LocaSerializable[] Values;
        }

        [SerializeField, EnumCollection(typeof(Aspect))]
        LocaCollection aspectLocaTitle;
        [SerializeField, EnumCollection(typeof(Aspect))]
        LocaCollection aspectVulnerabilityLocaDesc;
        [SerializeField, EnumCollection(typeof(Aspect))]
        LocaCollection aspectDamageLocaDesc;

        [SerializeField, EnumCollection(typeof(HotkeyGroups))]
        LocaCollection hotkeyGroups;

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            Instance = null;
        }

        public static LocaSerializable GetAspect(Aspect aspect, AspectLocaType type)
        {
            if (Instance == null) return null;

            // Any type other than `Title` and `DamageDesc` selects the vulnerability descriptions.
            var collection = (type == AspectLocaType.Title)
                ? Instance.aspectLocaTitle
                : (type == AspectLocaType.DamageDesc
                    ? Instance.aspectDamageLocaDesc
                    : Instance.aspectVulnerabilityLocaDesc);

            var aspects = Enum<Aspect>.GetValues();
            for (var i = 0; i < aspects.Length; ++i)
            {
                // Matching by position means array element i belongs to the i-th enum value.
                if (aspects[i] == aspect)
                {
                    return collection.Values[i];
                }
            }

            return null;
        }

        public static LocaSerializable GetHotkeyGroup(HotkeyGroups group)
        {
            if (Instance != null)
            {
                var groups = Enum<HotkeyGroups>.GetValues();

                // Taking the minimum keeps a shorter array from being indexed past its end. Groups
                // beyond it fall through to the empty result.
                var num = System.Math.Min(groups.Length, Instance.hotkeyGroups.Values.Length);
                for (var i = 0; i < num; ++i)
                {
                    if (groups[i] == group)
                    {
                        return Instance.hotkeyGroups.Values[i];
                    }
                }
            }

            // Unlike `GetAspect`, a miss or missing instance yields an empty entry, not null.
            return new LocaSerializable();
        }
    }
}
