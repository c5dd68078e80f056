/*
 * Turns emission on at the Effect event and off at Ended for every ParticleSystem and Playground
 * system under the asset instance linked from the parent's AssetLink, collected once at start; a
 * parent transform is required.
 */
using UnityEngine;
using Seltalia.Shared;

namespace  Seltalia.Client {

public class EffectVisualizationActivateParticleEffect : EffectStageHandler {

	ParticleSystem[] systems;
	ParticlePlayground.PlaygroundParticlesC[] playground;

	protected override void EvilStart() {
		base.EvilStart();
		var parent = transform.parent.GetComponent<AssetLink>();
		var obj = parent == null ? null : parent.GetAssetInstance();
		if( obj != null ) {
			systems = obj.GetComponentsInChildren<ParticleSystem>();
			playground = obj.GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>();
		}
	}

	public override void OnEvent( SkillEvent ev ) {
		if( ev == SkillEvent.Effect ) {
			Set( true );
		}
		else if( ev == SkillEvent.Ended ) {
			Set( false );
		}

	}

	void Set( bool enable ) {
		// With no AssetLink or no asset instance nothing was collected, so every event is ignored.
		if( systems == null ) {
			return;
		}
		for( int i = 0; i < systems.Length; ++i ) {
			systems[ i ].enableEmission = enable;
		}
		for( int i = 0; i < playground.Length; ++i ) {
            playground[i].emit = enable;
		}
	}
}
}
