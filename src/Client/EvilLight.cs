/*
 * Holds a light's region, number and Evil flag for the inspector.
 */
using UnityEngine;

namespace Seltalia.Client
{
    public class EvilLight : EvilBehaviour
    {
        public EvilTerrain Region;

        public int Number;

        public bool Evil = true;
    }
}
