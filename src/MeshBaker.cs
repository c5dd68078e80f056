/*
 * Combines many mesh instances into one mesh with one submesh per distinct material. Instances are
 * queued with AddInstance or AddInstances. Bake then groups every submesh by its material, merges
 * each group into a temporary single-submesh mesh, and stitches those into the result. It returns
 * the material count, with the material array in matching submesh order.
 */
using System.Collections.Generic;
using Seltalia.Client;
using UnityEngine;

public class MeshBaker
{
    public struct MeshInstance
    {
        public Mesh      mesh;
        public Material[] materials;
        public Matrix4x4 transform;
    }

    private List<MeshInstance> inputInstances = new List<MeshInstance>();

    public void AddInstance(MeshInstance instance)
    {
        this.inputInstances.Add(instance);
    }

    public void AddInstances(IEnumerable<MeshInstance> instances)
    {
        this.inputInstances.AddRange(instances);
    }

    public int Bake(out Mesh resultMesh, out Material[] resultMaterials)
    {
        var uniqueMaterials = new Dictionary<Material, List<CombineInstance>>();
        foreach (var inputInstance in this.inputInstances)
        {
            // Submesh i of the mesh is paired with materials[i], so the length of the materials
            // array sets how many submeshes are used.
            int materialCount = inputInstance.materials.Length;
            for (int i = 0; i < materialCount; ++i)
            {
                var material = inputInstance.materials[i];

                var combineInstance = new CombineInstance
                {
                    mesh         = inputInstance.mesh,
                    subMeshIndex = i,
                    transform    = inputInstance.transform
                };

                List<CombineInstance> combineList;
                if (!uniqueMaterials.TryGetValue(material, out combineList))
                {
                    combineList = new List<CombineInstance>();
                    uniqueMaterials.Add(material, combineList);
                }

                combineList.Add(combineInstance);
            }
        }

        int uniqueMaterialCount = uniqueMaterials.Count;

        resultMaterials = new Material[uniqueMaterialCount];
        // Keys and Values of the same unmodified Dictionary enumerate in matching order, so
        // resultMaterials[k] lines up with submesh k of the result.
        uniqueMaterials.Keys.CopyTo(resultMaterials, 0);

        int j = 0;
        CombineInstance[] combineResult = new CombineInstance[uniqueMaterialCount];
        foreach (var combineList in uniqueMaterials.Values)
        {
            var temporaryMesh = new Mesh();
            temporaryMesh.SetHideFlags(GoodHideFlags.DontSave);
            temporaryMesh.CombineMeshes(combineList.ToArray(), true, true);

            combineResult[j].mesh         = temporaryMesh;
            combineResult[j].subMeshIndex = 0;
            j++;
        }

        resultMesh = new Mesh();
        resultMesh.SetHideFlags(GoodHideFlags.DontSave);
        // Keeps one submesh per group and ignores matrices. This matters because the combineResult
        // transforms were never set, and the group meshes already have their transforms applied.
        resultMesh.CombineMeshes(combineResult, false, false);

        foreach (var combineInstance in combineResult)
        {
            // The temporary group meshes are only inputs, so they are destroyed once copied into
            // the result.
            Object.DestroyImmediate(combineInstance.mesh);
        }

        combineResult = null;

        return uniqueMaterialCount;
    }
}
