using System;
using System.Collections.Generic;

namespace Seltalia.Shared
{
    /// <summary>
    /// Reuses temporary lists: Get a list, and Free it when done (it is cleared and kept for the
    /// next Get). GetDisposable/GetWithUsing free it at the end of a using block.
    /// </summary>
    public static class ListPool<T>
    {
        private static readonly Stack<List<T>> pool = new Stack<List<T>>();

        public static List<T> Get()
        {
            lock (pool)
            {
                if (pool.Count > 0)
                    return pool.Pop();
            }
            return new List<T>();
        }

        /// <summary>Returns the list to the pool and sets the reference to null.</summary>
        public static void Free(ref List<T> list)
        {
            if (list == null)
                return;
            list.Clear();
            lock (pool)
                pool.Push(list);
            list = null;
        }

        public static Pooled GetDisposable()
        {
            return new Pooled(Get());
        }

        public static Pooled GetWithUsing()
        {
            return new Pooled(Get());
        }

        /// <summary>A pooled list that goes back to the pool on Dispose.</summary>
        public struct Pooled : IDisposable
        {
            private List<T> list;

            public Pooled(List<T> list)
            {
                this.list = list;
            }

            public List<T> List
            {
                get { return list; }
            }

            public List<T> Value
            {
                get { return list; }
            }

            public void Dispose()
            {
                Free(ref list);
            }
        }
    }
}
