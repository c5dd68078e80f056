/*
 * Loads MovieTexture assets through Unity's Resources.Load; Init has an empty body.
 */
using UnityEngine;
namespace Seltalia.Client
{
    public static class ResManager
    {
        public static void Init()
        {
        }
        public static MovieTexture LoadVideo(string filename)
        {
            return Resources.Load<MovieTexture>(filename);
        }
    }
}
