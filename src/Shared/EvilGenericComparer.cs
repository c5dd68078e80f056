using System;
using System.Collections.Generic;

namespace Seltalia.Shared
{
    /// <summary>
    /// Equality and ordering given as two functions. Default uses the type's own Equals,
    /// GetHashCode and CompareTo; the serializers give it to sets and dictionaries with value-type
    /// keys.
    /// </summary>
    public class EvilGenericComparer<T> : IEqualityComparer<T>, IComparer<T>
    {
        public static readonly EvilGenericComparer<T> Default = new EvilGenericComparer<T>(Comparer<T>.Default.Compare, EqualityComparer<T>.Default.Equals);

        private readonly Func<T, T, int> compare;
        private readonly Func<T, T, bool> equals;

        public EvilGenericComparer(Func<T, T, int> compare, Func<T, T, bool> equals)
        {
            this.compare = compare;
            this.equals = equals;
        }

        public bool Equals(T x, T y)
        {
            return equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return obj == null ? 0 : obj.GetHashCode();
        }

        public int Compare(T x, T y)
        {
            return compare(x, y);
        }
    }
}
