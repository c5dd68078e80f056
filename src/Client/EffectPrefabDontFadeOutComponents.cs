/*
 * Pooled effect component holding a list of components: claiming does nothing, and releasing only
 * asserts that none of the listed components is a Transform.
 */
using UnityEngine;
using System;
using System.Linq;

using Log = LoggingBase<UnityEngine.Object>;

namespace Seltalia.Client {
[AddComponentMenu("Effects/Prefab: Dont Fade Out Components")]
public class EffectPrefabDontFadeOutComponents : MonoBehaviour, IPoolLifetime {
	public	Component[]	components;
	
	public void OnPoolClaim(Component template) {
		// Nothing to do
	}
	
	public void OnPoolRelease(ref float destroyTime) {
		Log.Assert(!this.components.Any(c => c is Transform), "EffectPrefabDontFadeOutComponents contains a transform. That is most likely not what you want. Ask Alex or Sam how to link specific components instead of whole gameObjects");
	}
	
}

}
