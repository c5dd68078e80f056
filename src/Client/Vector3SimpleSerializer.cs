using System;
using System.Globalization;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class Vector3SimpleSerializer : ISimpleSerializer<Vector3>
    {
        public string ToSimpleString(Vector3 value)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", value.x, value.y, value.z);
        }

        public Vector3 FromSimpleString(string value)
        {
            // Accepts "x y z" or "x z"; with only two values y becomes 0 and the second value is
            // z.
            int index = value.IndexOf(' ');
            int index2 = value.IndexOf(' ', index + 1);
            
            float x = float.Parse(value.Substring(0, index), CultureInfo.InvariantCulture);

            // Example: "1 5" gives (1, 0, 5); a string without any space makes Substring throw.
            float y = index2 == -1
                      ? 0
                      : float.Parse(value.Substring(index + 1, index2 - index - 1), CultureInfo.InvariantCulture);

            float z = float.Parse(index2 == -1
                                  ? value.Substring(index + 1)
                                  : value.Substring(index2 + 1), CultureInfo.InvariantCulture);

            return new Vector3(x, y, z);
        }
    }
}
