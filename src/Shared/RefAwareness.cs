using System;
using System.Collections.Generic;
using System.Reflection;

namespace Seltalia.Shared
{
    /// <summary>
    /// Used for "AddReference(object)" calls. When an object added with AddReference will is also used in a composed object tree passed to a call to
    /// AddReference during serialization, then only the first object will be serialized completely. The second and all further references will only be added
    /// with the id of the previously serialized object. On loading the id will be found and the object restored first, and, when the object instance is available,
    /// the object will be restored properly.
    /// 
    /// The methods of this class are used by hierarchical serializers for those AddReference-calls, all other serializers will make use of this automatically.
    /// </summary>
    public class RefAwareness
    {
        bool secondRun;
        /// <summary>
        /// Dictionaries compare by reference identity, so distinct objects that are equal by value
        /// still get separate ids.
        /// </summary>
        private Dictionary<object, int> originalIds = new Dictionary<object, int>(new SameComparer());
        private Dictionary<object, int> references = new Dictionary<object, int>(new SameComparer());
        private Dictionary<int, object> reverse = new Dictionary<int, object>();

        private Dictionary<object, object> cloneReferences = new Dictionary<object, object>(new SameComparer());

        private HashSet<object> required = new HashSet<object>(new SameComparer());

        /// <summary>
        /// Ids start at 1. Id 0 means "not tracked" in LookupId and AddReference.
        /// </summary>
        private int idCounter = 1;

        public RefAwareness()
        {
        }

        /// <summary>
        /// Restores ids from an earlier run for objects still alive, and starts new ids above the
        /// highest one restored.
        /// </summary>
        public RefAwareness(List<WeakRefAndId> originialIds)
        {
            foreach (var x in originialIds)
            {
                if (!x.Reference.IsAlive)
                    continue;
                this.originalIds[x.Reference.Target] = x.Id;
                idCounter = Math.Max(idCounter, x.Id + 1);
            }
        }

        private static Dictionary<Type, bool> cache = new Dictionary<Type, bool>();

        public bool IsRequired(object obj)
        {
            return required.Contains(obj);
        }

        public int LookupId(object obj)
        {
            if (obj == null || !SupportsReferenceAwareness(obj.GetType()))
                return 0;
            int id;
            if (references.TryGetValue(obj, out id))
            {
                // During the first run, any object looked up again is marked as required, meaning
                // it is referenced more than once.
                if (!secondRun)
                    required.Add(obj);
                return id;
            }
            return 0;
        }

        private static bool SupportsReferenceAwarenessInt(Type type)
        {
            // never track structs (they can't be null)
            if (type.IsValueType)
                return false;
            // Strings, reflection members and types are never tracked by reference.
            if (type == typeof(string) || typeof(MemberInfo).IsAssignableFrom(type) || typeof(Type).IsAssignableFrom(type))
                return false;
            if (TypeUtils.GetCustomAttribute<NoAliasingAttribute>(type) != null)
                return false;
            // A type is excluded if any interface it implements is excluded, e.g. one marked
            // NoAliasing.
            foreach (Type t in type.GetInterfaces())
            {
                if (!SupportsReferenceAwarenessInt(t))
                    return false;
            }
            return true;
        }

        public static bool SupportsReferenceAwareness(Type type)
        {
            bool ret;
            // Results are cached per type. The check walks interfaces and reads attributes.
            lock (cache)
            {
                if (!cache.TryGetValue(type, out ret))
                {
                    ret = SupportsReferenceAwarenessInt(type);
                    cache.Add(type, ret);
                }
            }
            return ret;
        }

        public int AddReference(object obj)
        {
            return AddReference(obj, 0);
        }

        public int AddReference(object obj, int id)
        {
            // In the second run only objects found shared in the first run get ids. All others
            // return 0 and are written in full.
            if (secondRun && !required.Contains(obj))
                return 0;
            if (obj == null || !SupportsReferenceAwareness(obj.GetType()))
                return 0;
            // Ids are taken in this order: the explicit id, then a restored original id, then the
            // next counter value.
            if (id == 0 && !originalIds.TryGetValue(obj, out id))
                id = idCounter++;
            references[obj] = id;
            reverse[id] = obj;

            cloneReferences[obj] = obj;

            return id;
        }

        public object LookupReference(int id)
        {
            object obj;
            return reverse.TryGetValue(id, out obj) ? obj : null;
        }

        /// <summary>
        /// Starts the second run. Ids are cleared and renumbered from above the highest restored id,
        /// while the required set is kept.
        /// </summary>
        public void SecondRun()
        {
            secondRun = true;
            idCounter = 1;
            foreach (int restoredId in originalIds.Values)
                idCounter = Math.Max(idCounter, restoredId + 1);
            references.Clear();
            reverse.Clear();
        }

        public List<WeakRefAndId> IdList
        {
            get
            {
                List<WeakRefAndId> list = new List<WeakRefAndId>();
                foreach (var x in references)
                    list.Add(new WeakRefAndId { Reference = new WeakReference(x.Key), Id = x.Value });
                return list;
            }
        }

        public struct WeakRefAndId
        {
            public WeakReference Reference;
            public int Id;
        }

        public class SameComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            int IEqualityComparer<object>.GetHashCode(object obj)
            {
                // Uses the identity hash so that overridden GetHashCode on keys cannot merge
                // different objects.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }

        public bool TryGetCloneReference(object original, out object result)
        {
            return cloneReferences.TryGetValue(original, out result);
        }

        public void AddCloneReference(object original, object clone)
        {
            cloneReferences[original] = clone;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class NoAliasingAttribute : Attribute
    {
    }
}
