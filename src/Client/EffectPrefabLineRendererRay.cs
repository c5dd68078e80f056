/*
 * Draws an arched ray between a source and a target with every assigned LineRenderer, refreshed
 * per frame by a coroutine. Awake caches the time span covered by the height curve. OnEffectInit
 * starts Animate only for two non-null endpoints at distinct positions. Animate rebuilds the line
 * only when an endpoint has moved, using about one vertex per meter, lifting each vertex by the
 * curve and hiding the ray when its ends lie in different region bands.
 */
using UnityEngine;
using Seltalia.Shared;
using System.Collections;

namespace Seltalia.Client {

[AddComponentMenu("Effects/Prefab: LineRenderer Ray")]
public class EffectPrefabLineRendererRay : EffectVisualizationInit {
	
	public LineRenderer[]	lineRenderer;
	/// <summary>
	/// Height profile along the ray: zero at both ends, and the steep tangents raise it in between.
	/// </summary>
	public AnimationCurve	curve = new AnimationCurve(	new Keyframe(0.0f, 0.0f, 9.0f, 9.0f),
														new Keyframe(1.0f, 0.0f, -9.0f, -9.0f));
	
	private float	startTime;
	private float	endTime;
		
	// State
	private Vector3	lastFrom;
	private Vector3	lastTo;
	private int		lastSegments = -1;

	/// <summary>
	/// Editor helper that flattens the curve into a straight ray; both keys stay at times 0 and 1,
	/// so the cached span from Awake still matches.
	/// </summary>
	[ContextMenu("Set Curve to 0,0")]
	void SetCurveTo00() {
		this.curve = new AnimationCurve(new Keyframe(0.0f, 0.0f, 0.0f, 0.0f),
										new Keyframe(1.0f, 0.0f, 0.0f, 0.0f));
		this.SetEvilDirty();
	}
	
	void Awake() {
		// An empty or missing curve gives a zero span; Animate then exits without drawing.
		if(this.curve == null || this.curve.length == 0) {
			this.startTime = 0.0f;
			this.endTime = 0.0f;
		} else {
			this.startTime = curve.keys[0].time;
			this.endTime =curve.keys[curve.length-1].time;
		}
	}
	
	public override void OnEffectInit() {
		this.StopAllCoroutines();
		if(from == null || to == null) {
			return;
		}
		
		Vector3 a = this.fromPosition.GetPosition(this.from, CommonBones.None);
		Vector3 b = this.toPosition.GetPosition(this.to, CommonBones.None);
		
		float dist = (b - a).magnitude;
		// A zero-length ray is never animated, so nothing is drawn for it.
		if(dist == 0.0f) {
			return;
		}
		
		this.StartCoroutine("Animate");
	}
	
	private IEnumerator Animate() {
		if(this.curve == null || this.curve.length == 0) {
			yield break;
		}
		while (true) {
			if(this.from == null || to == null) {
				yield break;
			}
			Vector3 f = this.fromPosition.GetPosition(this.from, CommonBones.None);
			Vector3 t = this.toPosition.GetPosition(this.to, CommonBones.None);
			
			
			// Unchanged endpoints skip the rebuild and only wait for the next frame.
			if(f == this.lastFrom && t == this.lastTo) {
				yield return null;
			} else {
			
			this.lastFrom = f;
			this.lastTo = t;
			
			// The ray is visible only when both ends truncate to the same band index of x /
			// RegionMeterDistance.
			bool sameRegion = ((int)(f.x / RegionShared.RegionMeterDistance) == (int)(t.x / RegionShared.RegionMeterDistance));
			// Whole meters plus two, always at least 2 so segments-1 below is never zero; e.g. a
			// 3.7 m ray gives 5 vertices.
			int segments = (int)(t - f).magnitude + 2;
			
			if(segments != this.lastSegments) {
				foreach(LineRenderer lr in this.lineRenderer) {
					lr.SetVertexCount(segments);
				}
				
				this.lastSegments = segments;
			}
			
			foreach(LineRenderer lr in this.lineRenderer) {
				lr.enabled = sameRegion;
			}

			float dt = (this.endTime - this.startTime);
			
			for(int i=0;i<segments;i++) {
				// d runs from 0 at the source to 1 at the target and is scaled into the curve's
				// time span before evaluation.
				float d = (float)i / (float)(segments-1);
				float height = curve.Evaluate(d * dt);
				
				Vector3 pos = Vector3.Lerp(f, t, d) + Vector3.up * height;
				
				foreach(LineRenderer lr in this.lineRenderer) {
					lr.SetPosition(i, pos);
				}
			}
			
			yield return null;
			}
		}
	}
}

}
