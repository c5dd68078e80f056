/*
 * Records which items each item depends on and enumerates every item once, each after all of its
 * dependencies, through a depth-first walk that rejects cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Util
{
    public class DependencyResolver<T>
    {
        Dictionary<T, List<T>> dependencies;

        public DependencyResolver()
        {
            dependencies = new Dictionary<T, List<T>>();
        }

        public DependencyResolver(IEqualityComparer<T> comparer)
        {
            dependencies = new Dictionary<T, List<T>>(comparer);
        }

        public void Add(T item, IEnumerable<T> childs)
        {
            List<T> list;
            if (!dependencies.TryGetValue(item, out list))
            {
                dependencies.Add(item, list = new List<T>());
            }
            list.AddRange(childs);
        }
		
		public void Add(T item, T child)
		{
			dependencies.AddToList(item, child);
		}

        public IEnumerable<T> All
        {
            get
            {
                // Shared across all roots, so an item reached from several keys is yielded only
                // once; the stack set is fresh for each root and holds only the current path.
                var already = new HashSet<T>(dependencies.Comparer);
                foreach (var block in dependencies.Keys)
                {
                    foreach (var child in Expand(block, already, new HashSet<T>(dependencies.Comparer)))
                        yield return child;
                }
            }
        }

        IEnumerable<T> Expand(T item, HashSet<T> already, HashSet<T> stack)
        {
            if (already.Contains(item))
                yield break;
            // An item already on the current path means a cycle: with A depending on B and B
            // depending on A, Expand(A) pushes A, recurses into B, meets A again and throws during
            // enumeration.
            if (stack.Contains(item))
                throw new Exception("Circular dependency for '" + (item is Block?((Block)(object)item).Name:item.ToString())+"'");
            stack.Add(item);
            List<T> children;
            if (dependencies.TryGetValue(item, out children))
            {
                if (children != null)
                    foreach (var child in children)
                        foreach (var c in Expand(child, already, stack))
                            yield return c;
            }
            // An item is marked done and yielded only after its children, so the chain A→B→C gives
            // C, B, A; items that appear only as children are still yielded.
            already.Add(item);
            stack.Remove(item);
            yield return item;
        }
    }
}
