/*
 * Indexes enabled units by type name so the units of one type owned by a given owner can be found
 * or counted. The static cache maps each type name to the components listing it. Only components
 * present in All, which holds the enabled ones, are put into the cache, and the Types setter,
 * OnEvilEnable and OnEvilDisable keep the cache in step as types or the enabled state change.
 * Lookups then keep the entries whose UnitClient on the same object has the requested owner.
 */
using UnityEngine;
using System.Collections.Generic;
using Seltalia.Shared;
using System;

namespace Seltalia.Client
{
    [RPCTarget]
	public class UnitTypeClient : EvilBehaviour
	{
        /// <summary>
        /// Starts empty rather than null, so enabling before any sync adds nothing to the cache.
        /// </summary>
        string[] types = new string[0];

        public static List<UnitTypeClient> All = new List<UnitTypeClient>();

        static Dictionary<string, List<UnitTypeClient>> cache = new Dictionary<string, List<UnitTypeClient>>();

        [SynchFrom((ushort)38947)]
        public string[] Types
        {
            get
            {
                return types;
            }
            set
            {
                // Old names are removed first so a name missing from the new array no longer finds
                // this unit.
                if (this.types != null)
                {
                    for (int i = 0; i < this.types.Length; i++)
                    {
                        ListUtils.RemoveFromList(cache, this.types[i], this);
                    }
                }
                this.types = value;
                // A disabled component stores the new names but is cached only later by
                // OnEvilEnable. Example: an enabled unit going from {"a","b"} to {"b","c"} is
                // removed under "a" and "b", then added under "b" and "c".
                if (this.types != null && All.Contains(this))
                {
                    for (int i = 0; i < this.types.Length; i++)
                    {
                        ListUtils.AddToList(cache, this.types[i], this);
                    }
                }
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it; an unknown type leaves the list
        /// unchanged, and units with no UnitClient or another owner are skipped.
        /// </summary>
        public static void GetEnabled(string type, OwnerEn owner, List<UnitTypeClient> result)
        {
            List<UnitTypeClient> units;
            if (!cache.TryGetValue(type, out units)) return;
            for (int i = 0; i < units.Count; i++)
            {
                UnitClient unit = units[i].GetComponent<UnitClient>();
                if (unit == null || unit.Owner != owner) continue;
                result.Add(units[i]);
            }
        }
        [Obsolete]
        public static IEnumerable<UnitTypeClient> GetEnabled(string type, OwnerEn owner)
        {
            List<UnitTypeClient> units;
            if (!cache.TryGetValue(type, out units)) yield break;
            for(int i = 0; i < units.Count; i++)
            {
                UnitClient unit = units[i].GetComponent<UnitClient>();
                if (unit == null || unit.Owner != owner) continue;
                yield return units[i];
            }
        }

        /// <summary>
        /// Uses the same filter as GetEnabled but only counts, returning 0 for a type with no
        /// entry.
        /// </summary>
        public static int CountEnabled(string type, OwnerEn owner)
        {
            List<UnitTypeClient> units;
            if (!cache.TryGetValue(type, out units)) return 0;
            int count = 0;
            for (int i = 0; i < units.Count; i++)
            {
                UnitClient unit = units[i].GetComponent<UnitClient>();
                if (unit == null || unit.Owner != owner) continue;
                count++;
            }
            return count;
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            // Added to All before the names are cached, so a Types value set from now on is cached
            // as well.
            All.Add(this);

            if (this.types != null)
            {
                for (int i = 0; i < this.types.Length; i++)
                {
                    ListUtils.RemoveFromList(cache, this.types[i], this);
                    ListUtils.AddToList(cache, this.types[i], this);
                }
            }
        }

        protected override void OnEvilDisable()
        {
            // Leaving All first means a Types value set while disabled is stored but not cached.
            All.Remove(this);

            if (this.types != null)
            {
                for (int i = 0; i < this.types.Length; i++)
                {
                    ListUtils.RemoveFromList(cache, this.types[i], this);
                }
            }
            base.OnEvilDisable();
        }
	}
}
