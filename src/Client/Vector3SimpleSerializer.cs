/*
 * Writes a Vector3 as three space-separated invariant-culture floats. It parses either three
 * values or two, where a two-value string fills x and z and leaves y at zero.
 */
using System;
using System.Globalization;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    /// <summary>
    /// The block methods below share one Fail message pattern that names T and the value or block
    /// involved.
    /// </summary>
    public class Vector3SimpleSerializer : ISimpleSerializer<Vector3>
    {
        public string ToSimpleString(Vector3 value)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", value.x, value.y, value.z);
        }

        public Vector3 FromSimpleString(string value)
        {
            int firstSpace = value.IndexOf(' ');
            int secondSpace = value.IndexOf(' ', firstSpace + 1);
            
            float x = float.Parse(value.Substring(0, firstSpace), CultureInfo.InvariantCulture);

            // Example: "1 2" has no second space, so y is 0 and the text after the first space, 2,
            // becomes z.
            float y = secondSpace == -1
                      ? 0
                      : float.Parse(value.Substring(firstSpace + 1, secondSpace - firstSpace - 1), CultureInfo.InvariantCulture);

            float z = float.Parse(secondSpace == -1
                                  ? value.Substring(firstSpace + 1)
                                  : value.Substring(secondSpace + 1), CultureInfo.InvariantCulture);

            return new Vector3(x, y, z);
        }
    }
}
