/*
 * Effect initializer that collects every TrailRenderer_Base under its GameObject once in Awake and
 * switches all of them to emitting each time the effect is initialized.
 */
using UnityEngine;

using PigeonCoopToolkit.Effects.Trails;

namespace Seltalia.Client {
[AddComponentMenu("Effects/Prefab: Enable Trails on Detach")]
public class EffectPrefabEnableTrailsOnDetach : EffectVisualizationInit {
	
	private TrailRenderer_Base[]	trails;
	
	void Awake() {
		trails = this.gameObject.GetComponentsInChildren<TrailRenderer_Base>();
	}
	
	public override void OnEffectInit() {
		for(int i=0;i<this.trails.Length;i++) {
			this.trails[i].Emit = true;
		}
	}
	
}

}
