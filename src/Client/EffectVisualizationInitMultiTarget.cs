/*
 * Effect init base that also receives the whole chosen target list.
 */
using Seltalia.Shared;
using UnityEngine;

namespace  Seltalia.Client {

public abstract class EffectVisualizationInitMultiTarget : EffectVisualizationInit {

	internal GameObject[] allTargets;
}
}
