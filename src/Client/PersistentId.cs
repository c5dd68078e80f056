/*
 * Wraps an int as a serializable identifier in which zero marks "invalid". Equality, the operators
 * and hashing all compare only that int, and the struct doubles as its own equality comparer.
 */
using System.Collections;
using System.Collections.Generic;

namespace Seltalia.Client
{
    [System.Serializable]
    public struct PersistentId:IEqualityComparer<PersistentId>
    {
        public int value;

        /// <summary>
        /// Since zero is the marker, a default-constructed PersistentId is already invalid.
        /// </summary>
        public bool IsInvalid
        {
            get { return value == 0; }
        }

        public static PersistentId Invalid
        {
            get { return new PersistentId() {value = 0}; }
        }


        public override bool Equals (object obj)
        {
            return obj is PersistentId && (PersistentId) obj == this;
        }

        public override int GetHashCode ()
        {
            return value.GetHashCode();
        }

        /// <summary>
        /// The comparer methods ignore the instance they are called on and use only their
        /// arguments.
        /// </summary>
        public bool Equals (PersistentId x, PersistentId y)
        {
            return x == y;
        }

        public int GetHashCode (PersistentId obj)
        {
            return obj.GetHashCode();
        }

        public static bool operator == (PersistentId one, PersistentId two)
        {
            return one.value == two.value;
        }

        public static bool operator != (PersistentId one, PersistentId two)
        {
            return one.value != two.value;
        }
    }
}
