using System.Collections.Generic;

namespace Seltalia.Shared
{
    /// <summary>
    /// Picks one of the added values at random, each with the chance weight / total weight.
    /// </summary>
    public class ProbabilityRandomizer<T>
    {
        public struct WeightValuePair
        {
            public int Weight;
            public T Value;
        }

        private readonly List<WeightValuePair> entries = new List<WeightValuePair>();
        private int totalWeight;

        public void Add(int weight, T value)
        {
            if (weight <= 0)
                return;
            entries.Add(new WeightValuePair { Weight = weight, Value = value });
            totalWeight += weight;
        }

        /// <summary>A weighted random value; default when nothing with a positive weight was added.</summary>
        public T Next()
        {
            if (totalWeight <= 0)
                return default(T);
            int r = RandomUtil.Next(totalWeight);
            foreach (var e in entries)
            {
                if (r < e.Weight)
                    return e.Value;
                r -= e.Weight;
            }
            return entries[entries.Count - 1].Value;
        }
    }
}
