/*
 * Flies this GameObject from a source to a target at projectileSpeed, either straight or along a
 * raised arc. Awake chooses a flat or arched height curve from `curved`, so that flag must be set
 * before Awake. OnEffectInit resets the timer, computes the flight time as distance divided by
 * speed and starts Fly. Fly advances time each frame, interpolates from the stored source toward
 * the target (a fixed position, or the live one with followTarget), adds the arc height and turns
 * to face the new position. On arrival it snaps to the target and, with followTarget, attaches to
 * it.
 */
using UnityEngine;
using Seltalia.Shared;
using System.Collections;

namespace Seltalia.Client {

[AddComponentMenu("Effects/Prefab: Move Object To Target")]
public class EffectPrefabMoveObjectToTarget : EffectVisualizationInit {

	public bool				curved;
	
	private float	startTime;
	private float	endTime;
	
	private float	timeTotal;
	private float	time;
	
	private Vector3	source;

	/// <summary>
	/// Default arc: zero height at both ends, with tangents of 4 lifting the middle; replaced by a
	/// flat curve in Awake unless `curved` is set.
	/// </summary>
	private AnimationCurve	curve = new AnimationCurve(	new Keyframe(0.0f, 0.0f, 4.0f, 4.0f),
														new Keyframe(1.0f, 0.0f, -4.0f, -4.0f));
	
	void Awake() {
		if(!this.curved) {
			this.curve = new AnimationCurve(new Keyframe(0.0f, 0.0f),
											new Keyframe(1.0f, 0.0f));
		}
		
		if(this.curve == null || this.curve.length == 0) {
			this.startTime = 0.0f;
			this.endTime = 0.0f;
		} else {
			this.startTime = curve.keys[0].time;
			this.endTime =curve.keys[curve.length-1].time;
		}
	}
	
	public override void OnEffectInit() {
		this.time = 0.0f;
		this.timeTotal = 0.0f;
		
		this.StopAllCoroutines();
		// Zero speed means no flight, which also keeps the division below from dividing by zero.
		if(this.projectileSpeed == 0.0f) {
			return;
		}
		
		if(from == null || to == null) {
			return;
		}
		
		this.source = this.fromPosition.GetPosition(this.from, CommonBones.None);
		Vector3 b = this.toPosition.GetPosition(this.to, CommonBones.None);
		
		float dist = (b - this.source).magnitude;
		// Source and target at the same point: no flight.
		if(dist == 0.0f) {
			return;
		}
		
		// Flight duration in seconds, e.g. 10 m at speed 5 gives 2 s.
		this.timeTotal = dist / this.projectileSpeed;
		
		this.StartCoroutine("Fly");
	}
	
	private IEnumerator Fly() {
		// With no usable curve the object jumps straight to the target's location and rotation.
		if(this.curve == null || this.curve.length == 0) {
			if(this.to != null) {
				Pair<Vector3, Quaternion> p = this.toPosition.GetLocation(this.to);
				this.transform.position = p.First;
				this.transform.rotation = p.Second;
			}
			yield break;
		}
		
		// Target position taken once at the start; it is the endpoint for the whole flight unless
		// followTarget is set.
		Vector3 position = (this.to != null) ? this.toPosition.GetPosition(this.to, CommonBones.None) : Vector3.zero;
		while (true) {
			// Update emitter position and find time fraction
			yield return null;
			
			if(this.from == null || to == null) {
				break;
			}
			this.time += Time.deltaTime;
			
			// Found our target?
			if(this.time >= this.timeTotal) {
				// On arrival, a followed target is sampled once more so the final snap lands on
				// its current position.
				if(this.followTarget) {
					position = this.toPosition.GetPosition(this.to, CommonBones.None);
				}
				this.transform.position = position;
								
				if(this.followTarget) {
					this.toPosition.Attach(this.to, this.gameObject);
				}
				break;
			}

			float d = (this.endTime - this.startTime);
			if(this.timeTotal != 0.0f) {
				// d becomes the elapsed fraction scaled into the curve span; with keys at 0 and 1,
				// 1 s into a 2 s flight gives d = 0.5.
				d = (this.time / this.timeTotal) * d;
			}
			// The curve value is scaled by the span again, so a span of 1 leaves the curve height
			// unchanged.
			float height = curve.Evaluate(d) * (this.endTime - this.startTime);
			
			Vector3 t = !this.followTarget ? position : this.toPosition.GetPosition(this.to, CommonBones.None);
			Vector3 newPos = Vector3.Lerp(this.source, t, d);
			newPos += Vector3.up * height;
			
			// Update position if needed
			if(newPos != this.transform.position) {
				// Turns toward the new point before moving there, so the object faces its
				// direction of travel.
				this.transform.LookAt(newPos);
				this.transform.position = newPos;
			}
		}
	}
}

}
