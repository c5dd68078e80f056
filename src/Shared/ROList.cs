/*
 * Wraps a List<T> that the caller keeps owning, and answers every read from that list at the
 * moment of the call, so later changes to it show up here.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Seltalia.Shared
{
    /// <summary>
    /// A read-only view of a list without copying; the mutators of IList throw.
    /// </summary>
    public struct ROList<T> : IList<T>
    {
        private readonly List<T> list;

        /// <summary>
        /// A default ROList wraps null, so Count, the indexer and every other read on it throw
        /// NullReferenceException.
        /// </summary>
        public ROList(List<T> list)
        {
            this.list = list;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public T this[int index]
        {
            get { return list[index]; }
            // IList<T> needs a setter, so one exists, but it always throws.
            set { throw new NotSupportedException(); }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int IndexOf(T item) { return list.IndexOf(item); }
        public bool Contains(T item) { return list.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { list.CopyTo(array, arrayIndex); }
        /// <summary>
        /// Returning the List&lt;T&gt;.Enumerator struct lets foreach over an ROList run without
        /// boxing; the explicit interface versions below box it.
        /// </summary>
        public List<T>.Enumerator GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator<T> IEnumerable<T>.GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }

        void IList<T>.Insert(int index, T item) { throw new NotSupportedException(); }
        void IList<T>.RemoveAt(int index) { throw new NotSupportedException(); }
        void ICollection<T>.Add(T item) { throw new NotSupportedException(); }
        void ICollection<T>.Clear() { throw new NotSupportedException(); }
        bool ICollection<T>.Remove(T item) { throw new NotSupportedException(); }
    }
}
