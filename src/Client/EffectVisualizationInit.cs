/*
 * Base for effect prefab components: a stage handler fills in the source, destination and motion
 * fields, then calls OnEffectInit.
 */
using UnityEngine;

namespace  Seltalia.Client {

public abstract class EffectVisualizationInit : MonoBehaviour {
    internal GameObject from;
    internal GameObject to;
    internal CommonBonePositionOffset fromPosition;
    internal CommonBonePositionOffset toPosition;
    internal float scatterRadius;
    internal float projectileSpeed;
    internal bool followTarget;

    public virtual void OnEffectInit() {}
}
}
