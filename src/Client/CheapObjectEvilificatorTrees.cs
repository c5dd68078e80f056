/*
 * Shrinks tree instances and hides them as the region under them turns, using a weight evaluated
 * at each tree's ground position for the layer's paint layer. Layers painted Neutral are rejected
 * in PrepareLayer; a weight of 0 or less hides a tree with a zero matrix, 0.999 or more leaves it
 * unchanged.
 */
using UnityEngine;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    [AddComponentMenu("Cheap Object/Evilificator Trees")]
    public class CheapObjectEvilificatorTrees : CheapObjectEvilificator
    {
        protected override bool PrepareLayer(CheapObjectLayer layer)
        {
            if (!base.PrepareLayer(layer))
                return false;

            if (layer.paintLayer == OutsideTerrain.PaintLayer.Neutral)
                return false;

            return true;
        }

        protected override void UpdateEvilificationOnLayer(CheapObjectLayer layer, FrustumCullCamera cullCam)
        {
            for (int i = 0; i < layer.ObjectCount; i++)
            {
                Matrix4x4 renderTransform;
                layer.GetInstanceTransform_Unsafe(i, out renderTransform);

                Matrix4x4 to = renderTransform;
                // Only the 2D translation is used, so a tree's height plays no part in its weight.
                Pos pos = renderTransform.GetTranslation2D();
                float w = regionEvilificator.EvalTreeAt(pos, layer.paintLayer);
                if (w <= 0f)
                {
                    to = Matrix4x4.zero;
                }
                else if (w < 0.999f)
                {
                    EvilificationSoundManager.UpdateEvilificationOnLayer(layer);

                    // Width follows 0.25 plus 0.75 times the square of (1.3w minus 0.3), so it
                    // never falls below 0.25; w 0.5 gives about 0.342. Height stays full down to w
                    // 0.3, then falls linearly, giving 0.5 at w 0.15.
                    float scaleG = w * 1.3f - 0.3f;
                    scaleG = 0.25f + 0.75f * scaleG * scaleG;
                    float scaleD = MathEx.Min(1f, w / 0.3f);
                    // The first and third columns, the local x and z axes, take the width factor;
                    // the middle column, local y, takes the height factor.
                    to.m00 *= scaleG;
                    to.m01 *= scaleD;
                    to.m02 *= scaleG;

                    to.m10 *= scaleG;
                    to.m11 *= scaleD;
                    to.m12 *= scaleG;

                    to.m20 *= scaleG;
                    to.m21 *= scaleD;
                    to.m22 *= scaleG;
                }

                layer.SetInstanceRenderTransform_Unsafe(i, to);
            }
        }
    }
}
