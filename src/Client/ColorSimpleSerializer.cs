/*
 * Converts Unity colours to and from strings through NGUITools. Color32 values pass through the
 * Color methods in both directions, so both types share one text format.
 */
using UnityEngine;
using Seltalia.Shared;
using Seltalia.Evil;

namespace Seltalia.Client
{
    public class ColorSimpleSerializer : ISimpleSerializer<Color>, ISimpleSerializer<Color32>
    {
        /// <summary>
        /// This is implemented explicitly because both interfaces declare FromSimpleString with the
        /// same parameter and different return types.
        /// </summary>
        Color ISimpleSerializer<Color>.FromSimpleString(string value)
        {
            return NGUITools.ParseColor(value, 0);
        }

        Color32 ISimpleSerializer<Color32>.FromSimpleString(string value)
        {
            return (Color32) (((ISimpleSerializer<Color>) this).FromSimpleString(value));
        }

        public string ToSimpleString(Color value)
        {
            return NGUITools.EncodeColor(value);
        }

        public string ToSimpleString(Color32 value)
        {
            return ToSimpleString((Color) value);
        }
    }
}
