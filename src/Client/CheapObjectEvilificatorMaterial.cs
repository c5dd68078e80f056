/*
 * Swaps each instance's mesh index among three material variants according to how far the region
 * around it has turned. PrepareLayer derives the variant material sets from Manager.materialData,
 * registers one mesh index per variant and stores the three indices per instance.
 * UpdateEvilificationOnLayer reads those indices, so PrepareLayer must have succeeded on a layer
 * before it is updated. Each update evaluates a weight at the instance's trigger position, mixes
 * it with the instance's sector state and picks the variant, passing an in-between weight to the
 * shader through the blend property.
 */
using UnityEngine;

namespace Seltalia.Client
{
    [AddComponentMenu("Cheap Object/Evilificator Material")]
    [ExecuteInEditMode]
    public class CheapObjectEvilificatorMaterial : CheapObjectEvilificator
    {
        public static bool IsEvilificatable(Material material)
        {
            // A material qualifies only if its shader exposes the same blend property that the
            // in-between branch of the update writes per instance.
            return material.HasProperty(MaterialProperties.blend.nameId);
        }

        protected override bool PrepareLayer(CheapObjectLayer layer)
        {
            // Any failed check returns false before any instance data is written, leaving the
            // layer untouched.
            if (!base.PrepareLayer(layer))
                return false;

            if (!layer.HasFeature(CheapObjectLayer.ObjectFeatures.MaterialConfig))
                return false;

            if (!layer.HasFeature(CheapObjectLayer.ObjectFeatures.MaterialEvilification))
                return false;

            layer.Features |= CheapObjectLayer.ObjectFeatures.MaterialEvilification;
            layer.Features |= CheapObjectLayer.ObjectFeatures.MaterialConfig;

            for (int i = 0; i < layer.ObjectCount; i++)
            {
                Mesh mesh;
                Material[] materials;
                ConstantsClient.Layers layers;	
                layer.GetInstanceMesh_Unsafe(i, out mesh, out materials, out layers);
                CheapObjectLayer.CO_MaterialEvilification m = layer.GetInstanceMaterialEvilification_Unsafe(i);
                // Each call finds or registers the combination of the original mesh, a variant
                // material set and the render layers, and writes its index into m; the three
                // indices are persisted at the end of the loop body for the update to read.
                layer.GetOrAddMeshIndex(mesh, GetGoodMaterials(materials), layers, out m.goodMesh);
                layer.GetOrAddMeshIndex(mesh, GetEvilMaterials(materials), layers, out m.evilMesh);
                layer.GetOrAddMeshIndex(mesh, GetBlendMaterials(materials), layers, out m.blendMesh);
                layer.SetInstanceMaterialEvilification_Unsafe(i, m);
            }

            return true;
        }

        Material[] GetGoodMaterials(Material[] materials)
        {
            // The good, evil and blend sets differ only in the index, 0, 1 or 2, they pass for the
            // shared blendKeywords set.
            return GetKeywordMaterials(materials, Evilification.blendKeywords, 0);
        }

        Material[] GetEvilMaterials(Material[] materials)
        {
            return GetKeywordMaterials(materials, Evilification.blendKeywords, 1);
        }

        Material[] GetBlendMaterials(Material[] materials)
        {
            return GetKeywordMaterials(materials, Evilification.blendKeywords, 2);
        }

        Material[] GetKeywordMaterials(Material[] materials, string[] keywordSet, int index)
        {
            // Whether variant materials are created or reused is decided by the manager's shared
            // material data, not here.
            return Manager.materialData.GetOrCreateKeywordMaterials(materials, keywordSet, index);
        }

        protected override void UpdateEvilificationOnLayer(CheapObjectLayer layer, FrustumCullCamera cullCam)
        {
            for (int i = 0; i < layer.ObjectCount; i++)
            {
                CheapObjectLayer.CO_Evilification e = layer.GetInstanceEvilification_Unsafe(i);
                float goodWeight, evilWeight;
                // Weights are always evaluated against the Evil paint layer, whatever paint layer
                // the layer itself has.
                regionEvilificator.EvalLayerWeightAt(e.triggerPosition, Sector, Evilification.RANGE_OBJECTS, OutsideTerrain.PaintLayer.Evil, out goodWeight, out evilWeight);
                // sectorState moves goodWeight toward evilWeight: with good 0.2, evil 0.8 and
                // state 0.5 the result is 0.5; state 0 keeps 0.2.
                goodWeight = Mathf.Lerp(goodWeight, evilWeight, e.sectorState);
                CheapObjectLayer.CO_MaterialEvilification m = layer.GetInstanceMaterialEvilification_Unsafe(i);
                // A weight of 0 or less selects goodMesh, 1 or more evilMesh, and anything between
                // blendMesh.
                if (goodWeight <= 0f)
                {
                    layer.SetMeshIndexNoBounds_Unsafe(i, m.goodMesh);
                }
                else if (goodWeight >= 1f)
                {
                    layer.SetMeshIndexNoBounds_Unsafe(i, m.evilMesh);
                }
                else
                {
                    layer.SetMeshIndexNoBounds_Unsafe(i, m.blendMesh);
                    MaterialPropertyBlock propertyBlock;
                    layer.GetInstancePropertiesUnity_Unsafe(i, out propertyBlock);
                    // The weight itself becomes the blend value, so a weight of 0.4 sets blend to
                    // 0.4 on this instance's property block.
                    propertyBlock.SetFloat(MaterialProperties.blend.nameId, goodWeight);
                }
            }
        }
    }
}
