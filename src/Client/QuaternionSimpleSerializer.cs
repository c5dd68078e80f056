/*
 * Writes a quaternion as four space-separated invariant-culture floats in x y z w order. It parses
 * that text back by walking one index shared across the four reads.
 */
using System;
using System.Globalization;
using Seltalia.Evil;

using UnityEngine;

using Seltalia.Shared;
using Quaternion=UnityEngine.Quaternion;

namespace Seltalia.Client
{
    public class QuaternionSimpleSerializer : ISimpleSerializer<Quaternion>
    {
        public string ToSimpleString(Quaternion value)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", value.x, value.y, value.z, value.w);
        }

        public Quaternion FromSimpleString(string value)
        {
            int i = 0;
            // C# evaluates arguments left to right, so the four NextFloat calls read x, y, z and w
            // in text order.
            return new Quaternion(NextFloat(value, ref i), NextFloat(value, ref i), NextFloat(value, ref i),
                                  NextFloat(value, ref i));
        }
        
        float NextFloat(string value, ref int i)
        {
            int end = value.IndexOf(' ', i);
            if (end == -1)
                end = value.Length;

            float result = float.Parse(value.Substring(i, end-i), CultureInfo.InvariantCulture);
            // Moves past the space, so for "0 0 0 1" i goes 0, 2, 4, 6.
            i = end + 1;
            return result;
        }
    }
}
