/*
 * Attaches an EvilTerrain reference, serialized with the scene or prefab, to a game object.
 */
using UnityEngine;

namespace Seltalia.Client {
    public class TerrainLink : MonoBehaviour {
        [SerializeField]
        public EvilTerrain Terrain;
    }
}
