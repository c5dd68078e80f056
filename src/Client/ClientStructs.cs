/*
 * Plain value structs holding arc slice ranges, draw records for meshes with or without a
 * MaterialPropertyBlock, a mesh instance id, and combat damage arguments.
 */
using UnityEngine;

namespace Seltalia.Client
{
    public struct ArcSliceClient
    {
        public float Arc;
        public float MinDistance;
        public float MaxDistance;
    }

    public struct DrawDataNoProperties
    {
        public Matrix4x4 transform;
        public Mesh mesh;
        public int subMesh;
        public Material material;
        public int cullLayer;
    }

    /// <summary>
    /// Same fields as DrawDataNoProperties plus a MaterialPropertyBlock; copying the struct copies
    /// references to the mesh, material and block, not the objects themselves.
    /// </summary>
    public struct DrawDataWithProperties
    {
        public Matrix4x4 transform;
        public Mesh mesh;
        public int subMesh;
        public Material material;
        public int cullLayer;
        public MaterialPropertyBlock properties;
    }

    public struct MeshInstanceReference
    {
        public uint id;
    }

    public struct OnCombatDamageArgs
    {
        public GameObject target;
        public GameObject attacker;
        public float damage;
        public bool isCrit;
    }
}
