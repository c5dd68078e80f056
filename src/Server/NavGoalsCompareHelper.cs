/*
 * Represents a set of navigation goal cells as an order-independent, duplicate-free key by packing
 * each cell into an int, sorting and deduplicating. Equals and GetHashCode compare these arrays,
 * so equal goal sets match as dictionary keys.
 */
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server {
    public class NavGoalsCompareHelper {
        private int[] data;

        public NavGoalsCompareHelper(NavCell goal) {
            data = new[] { Compress(goal) };
        }

        public NavGoalsCompareHelper(NavCell[] goals) {
            data = new int[goals.Length];
            for (int i = 0; i < goals.Length; i++) {
                data[i] = Compress(goals[i]);
            }

            System.Array.Sort(data);
            // After sorting, duplicates sit next to each other. Packed goals [5, 3, 5] sort to [3,
            // 5, 5], a duplicate is found, and data is rebuilt as [3, 5].
            for (int i = 0; i < data.Length - 1; i++) {
                if (data[i] == data[i + 1]) {
                    data = (from g in goals
                            select Compress(g)).OrderBy(g => g).Distinct().ToArray();
                    break;
                }
            }
        }

        /// <summary>
        /// Puts Z in the upper bits and adds X: Z = 2, X = 7 gives 131072 + 7 = 131079. Cells map
        /// to distinct ints only while X stays between 0 and 65535.
        /// </summary>
        private int Compress(NavCell goal) {
            return (goal.Z << 16) + goal.X;
        }

        public override bool Equals(object obj) {
            var o = obj as NavGoalsCompareHelper;
            if (o == null)
                return false;
            if (o.data.Length != data.Length)
                return false;

            for (int i = 0; i < data.Length; i++) {
                if (data[i] != o.data[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// XOR does not depend on element order, so equal sorted arrays always produce equal
        /// hashes.
        /// </summary>
        public override int GetHashCode() {
            int r = 0;
            for (int i = 0; i < data.Length; i++) {
                r ^= data[i].GetHashCode();
            }
            return r;
        }
    }
}
