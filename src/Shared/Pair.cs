using System.Collections.Generic;

namespace Seltalia.Shared
{
    /// <summary>
    /// Two values (a struct, so a default Pair has default parts; saved by PairSerializer).
    /// </summary>
    public struct Pair<A, B>
    {
        public A First;
        public B Second;

        public Pair(A first, B second)
        {
            First = first;
            Second = second;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Pair<A, B>))
                return false;
            var other = (Pair<A, B>)obj;
            // EqualityComparer.Default compares null parts without throwing.
            return EqualityComparer<A>.Default.Equals(First, other.First) && EqualityComparer<B>.Default.Equals(Second, other.Second);
        }

        public override int GetHashCode()
        {
            // Example: part hashes 2 and 5 give 2 * 31 + 5 = 67. A null part hashes as 0, and the
            // product wraps on overflow unless built checked.
            return EqualityComparer<A>.Default.GetHashCode(First) * 31 + EqualityComparer<B>.Default.GetHashCode(Second);
        }

        public override string ToString()
        {
            return "(" + First + ", " + Second + ")";
        }
    }

    public static class Pair
    {
        public static Pair<A, B> Create<A, B>(A first, B second)
        {
            return new Pair<A, B>(first, second);
        }

        /// <summary>
        /// Lets list.Add(a, b) build the pair in place.
        /// </summary>
        public static void Add<A, B>(this List<Pair<A, B>> list, A first, B second)
        {
            list.Add(new Pair<A, B>(first, second));
        }
    }
}
