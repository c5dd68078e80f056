/*
 * Disjoint-set forest in which each node is one element and its set is identified by the root
 * reached through parent links. Find compresses paths and Union links by rank, so chains stay
 * short.
 */
using System;

namespace Seltalia.Shared {
    public class UnionFind<T> {
        /// <summary>
        /// Points to the node itself at a root.
        /// </summary>
        UnionFind<T> parent;

        public ushort Rank;
        public T Value;


        public UnionFind(T value) {
            parent = this;
            Value = value;
        }

        /// <summary>
        /// Recursively repoints every node on the path to the root, so later calls take one step.
        /// </summary>
        public UnionFind<T> Find() {
            if (parent != this) {
                parent = parent.Find();
            }
            return parent;
        }

        public bool IsUnionedWith(UnionFind<T> other) {
            if (other == null) {
                throw new ArgumentNullException("other");
            }

            return Find() == other.Find();
        }

        /// <summary>
        /// Returns false when both nodes are already in one set. With equal ranks, the other node's
        /// root goes under this root, whose rank grows by one; for example, two rank-0 singletons
        /// give a root of rank 1.
        /// </summary>
        public bool Union(UnionFind<T> other) {
            if (other == null) {
                throw new ArgumentNullException("other");
            }
            var xRoot = Find();
            var yRoot = other.Find();
            if (xRoot == yRoot) {
                return false;
            }

            // x and y are not in same set, so we merge them
            if (xRoot.Rank < yRoot.Rank) {
                xRoot.parent = yRoot;
            } else if (xRoot.Rank > yRoot.Rank) {
                yRoot.parent = xRoot;
            } else {
                yRoot.parent = xRoot;
                xRoot.Rank = (ushort)(xRoot.Rank + 1);
            }
            return true;
        }
    }
}
