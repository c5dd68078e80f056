/*
 * Moves or rotates each object's rendered pose toward an offset pose as its region turns, and
 * hides it with a zero matrix once the weight reaches zero. InitCheapObject reads per-instance
 * parameters from an optional EvilificationTarget component, falling back to defaults, converts
 * them to world space and stores them in the layer. UpdateEvilificationOnLayer reads them back
 * each pass, so InitCheapObject must have run for an instance before its update. A weight of 1 or
 * more leaves the base transform unchanged; weights between apply the fraction 1 minus the weight
 * of the full offset.
 */
using UnityEngine;

namespace Seltalia.Client
{
    [AddComponentMenu("Cheap Object/Evilificator Transform")]
    [ExecuteInEditMode]
    public class CheapObjectEvilificatorTransform : CheapObjectEvilificator
    {
        public static void InitCheapObject(GameObject go, CheapObjectLayer layer, int instance)
        {
            // Without an EvilificationTarget the object sinks straight down in world space by a
            // distance derived from its mesh, since an amount of 0 selects the automatic distance.
            var mode = EvilificationTarget.Mode.Move_WorldSpace;
            var direction = Vector3.down;
            var axis = Vector3.right;
            var center = Vector3.zero;
            var angle = 120f;
            var amount = 0f;

            var evilificationTarget = go.GetComponent<EvilificationTarget>();
            if (evilificationTarget != null)
            {
                mode = evilificationTarget.evilificationMode;
                direction = evilificationTarget.direction;
                axis = evilificationTarget.axis;
                center = evilificationTarget.center;
                angle = evilificationTarget.angle;
                amount = evilificationTarget.amount;
            }

            var te = layer.GetInstanceTransformEvilification_Unsafe(instance);

            // Only Rotate_ObjectSpace becomes Rotate; both move modes become Move and differ only
            // in how the direction is built.
            te.mode = mode == EvilificationTarget.Mode.Rotate_ObjectSpace ? CheapObjectLayer.CO_TransformEvilification.Mode.Rotate : CheapObjectLayer.CO_TransformEvilification.Mode.Move;

            switch (mode)
            {
                case EvilificationTarget.Mode.Move_ObjectSpace:
                case EvilificationTarget.Mode.Move_WorldSpace:
                    te.moveDirection = direction;
                    // Object-space directions are rotated into world space here because the update
                    // adds the offset directly to the matrix translation.
                    if (mode == EvilificationTarget.Mode.Move_ObjectSpace)
                        te.moveDirection = go.transform.rotation * te.moveDirection;

                    var moveAmount = amount;
                    // An amount of 0 means automatic: 5 units without a mesh, otherwise mesh
                    // height times world y scale times 1.05, at least 0.175; a mesh 2 high at
                    // scale 1.5 moves 3.15.
                    if (moveAmount == 0f)
                    {
                        moveAmount = 5f;
                        var meshFilter = go.GetComponent<MeshFilter>();
                        if (meshFilter != null && meshFilter.sharedMesh != null)
                        {
                            var meshBounds = meshFilter.sharedMesh.bounds;
                            moveAmount = meshBounds.size.y * go.transform.lossyScale.y * 1.05f;
                            moveAmount = Mathf.Max(moveAmount, 0.175f);
                        }
                    }
                    // The stored vector is the whole offset, direction times distance, so the
                    // update only scales it by its fraction.
                    te.moveDirection = te.moveDirection * moveAmount;
                    break;
                case EvilificationTarget.Mode.Rotate_ObjectSpace:
                    // Center and axis are converted to world space once here, so the update needs
                    // no GameObject.
                    te.rotationCenter = go.transform.TransformPoint(center);
                    te.rotation = Quaternion.AngleAxis(angle, go.transform.TransformDirection(axis));
                    break;
            }

            layer.SetInstanceTransformEvilification_Unsafe(instance, te);
        }

        protected override bool PrepareLayer(CheapObjectLayer layer)
        {
            if (!base.PrepareLayer(layer))
                return false;

            if (!layer.HasFeature(CheapObjectLayer.ObjectFeatures.TransformEvilification))
                return false;

            layer.Features |= CheapObjectLayer.ObjectFeatures.TransformEvilification;

            for (int i = 0; i < layer.ObjectCount; i++)
            {
            }

            return true;
        }

        protected override void UpdateEvilificationOnLayer(CheapObjectLayer layer, FrustumCullCamera cullCam)
        {
            for (int i = 0; i < layer.ObjectCount; i++)
            {
                Matrix4x4 renderTransform;
                // The stored instance transform is the base pose; each pass rebuilds the render
                // transform from it rather than accumulating.
                layer.GetInstanceTransform_Unsafe(i, out renderTransform);

                Matrix4x4 to = renderTransform;
                CheapObjectLayer.CO_Evilification e = layer.GetInstanceEvilification_Unsafe(i);
                float goodWeight, evilWeight;
                regionEvilificator.EvalLayerWeightAt(e.triggerPosition, Sector, Evilification.RANGE_OBJECTS, layer.paintLayer, out goodWeight, out evilWeight);
                goodWeight = Mathf.Lerp(goodWeight, evilWeight, e.sectorState);
                if (goodWeight <= 0f)
                {
                    // A zero matrix hides the instance while keeping its slot.
                    to = Matrix4x4.zero;
                }
                else if (goodWeight < 1f)
                {
                    // A weight of 0.25 gives t 0.75, so three quarters of the offset or rotation
                    // is applied.
                    float t = 1f - goodWeight;
                    CheapObjectLayer.CO_TransformEvilification te = layer.GetInstanceTransformEvilification_Unsafe(i);
                    switch (te.mode)
                    {
                        case CheapObjectLayer.CO_TransformEvilification.Mode.Move:
                            // Only the translation column changes, so the object moves without
                            // turning or scaling.
                            to.m03 += te.moveDirection.x * t;
                            to.m13 += te.moveDirection.y * t;
                            to.m23 += te.moveDirection.z * t;
                            break;
                        case CheapObjectLayer.CO_TransformEvilification.Mode.Rotate:
                            // The partial rotation is applied about rotationCenter by moving that
                            // point to the origin, rotating and moving back, all multiplied onto
                            // the left of the base pose so it acts in world space.
                            Quaternion q = Quaternion.Lerp(Quaternion.identity, te.rotation, t);
                            to =
                                Matrix4x4.TRS(te.rotationCenter, Quaternion.identity, Vector3.one) *
                                Matrix4x4.TRS(Vector3.zero, q, Vector3.one) *
                                Matrix4x4.TRS(-te.rotationCenter, Quaternion.identity, Vector3.one) *
                                renderTransform;
                            break;
                    }
                }

                layer.SetInstanceRenderTransform_Unsafe(i, to);
            }
        }
    }
}
