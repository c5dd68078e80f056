/*
 * Pooled effect component that, when released to its pool, reports the inspector-set delayTime as
 * the destroy delay.
 */
using UnityEngine;

namespace Seltalia.Client {
[AddComponentMenu("Effects/Prefab: Destroy Delayed")]
public class EffectPrefabDestroyDelayed : MonoBehaviour, IPoolLifetime {
	
	public float	delayTime;
	
	public void OnPoolClaim(Component template) {}
	public void OnPoolRelease(ref float destroyTime) { destroyTime = delayTime; }
}

}
