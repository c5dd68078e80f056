/*
 * Plays start, loop and end clips on a legacy Animation for a pooled effect prefab; init runs a
 * start-then-loop coroutine, and pool release switches to the end clip and stretches the destroy
 * delay so that clip can finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace  Seltalia.Client {

[AddComponentMenu( "Effects/Prefab: Play Animation")]
public class EffectPrefabPlayAnimation : EffectVisualizationInit, IPoolLifetime {

	public Animation target;
	public AnimationClip clipStart;
	public AnimationClip clipLoop;
	public AnimationClip clipEnd;

	public List<Component> noFadeOut;

	public override void OnEffectInit() {
		StartCoroutine( "Play" );
	}

	IEnumerator Play() {
		if( target != null && clipStart != null ) {
			target.Play( clipStart.name );
			// Waiting 90% of the clip starts the 0.1 s cross-fade just before the start clip ends;
			// a 2 s start clip hands over to the loop after 1.8 s.
			yield return new WaitForSeconds( clipStart.length * 0.9f );
		}
		if( target != null && clipLoop != null ) {
			target.CrossFade( clipLoop.name, 0.1f );
		}
	}

	public void OnPoolClaim( Component template ) {
	}

	public void OnPoolRelease( ref float destroyTime ) {
		if( target != null && clipEnd != null ) {
			target.CrossFade( clipEnd.name, 0.1f );
		}
		if( clipEnd != null ) {
			destroyTime = Math.Max( destroyTime, clipEnd.length );
		}
	}
}

}
