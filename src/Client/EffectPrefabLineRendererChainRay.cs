/*
 * Draws a polyline from a source object through one or more targets with every assigned
 * LineRenderer, refreshed each frame by a coroutine. OnEffectInit checks the endpoints, falls back
 * to the single `to` target when allTargets is empty, sizes each renderer to one vertex per target
 * plus the source, and restarts Animate. Animate re-reads all positions each frame and hides the
 * lines whenever any target lies in a different region band along x from the source.
 */
using UnityEngine;
using Seltalia.Shared;
using System.Collections;

namespace Seltalia.Client {

[AddComponentMenu("Effects/Prefab: LineRenderer Chain Ray")]
public class EffectPrefabLineRendererChainRay : EffectVisualizationInitMultiTarget {
	
	public LineRenderer[]	lineRenderer;
	
	private Vector3	lastFrom;
	private Vector3[]	lastTo;

	public override void OnEffectInit() {
		// Stops a previous Animate run so that re-initialization never leaves two coroutines
		// writing the same renderers.
		this.StopAllCoroutines();
		if(from == null) {
			return;
		}
		if(to == null) {
			if(allTargets == null || allTargets.Length == 0)
				return;
		}
		
		// With no explicit target list, `to` becomes the only target, so the line has exactly two
		// vertices.
		if(this.allTargets == null || this.allTargets.Length == 0) {
			this.allTargets = new GameObject[] {to};
		}

		this.lastTo = new Vector3[this.allTargets.Length];
		for(int i=0;i<this.lineRenderer.Length;i++) {
			this.lineRenderer[i].SetVertexCount(this.allTargets.Length + 1);
		}
		// Started by name, so StopAllCoroutines on the next init can end it.
		this.StartCoroutine("Animate");
	}
	
	private IEnumerator Animate() {
		Vector3[] t = new Vector3[this.allTargets.Length];
		while (true) {
			// Waits one frame first, so positions are first written on the frame after
			// initialization.
			yield return null;
			if(from == null) {
				yield break;
			}
			Vector3 f = this.fromPosition.GetPosition(this.from, CommonBones.None);
			
			bool positionsAreThesame = (f == this.lastFrom);
			// The region band is x divided by RegionShared.RegionMeterDistance and truncated; -1
			// is then used as the marker for targets in a different band.
			int regionIndex = (int)(f.x / RegionShared.RegionMeterDistance);
			
			for(int j=0;j<this.allTargets.Length;j++) {
				t[j] = this.toPosition.GetPosition(this.allTargets[j], CommonBones.None);
				if(positionsAreThesame) if(t[j] != this.lastTo[j]) positionsAreThesame = false;
				if(regionIndex != -1) {
					int targetRegionIndex = (int)(t[j].x / RegionShared.RegionMeterDistance);
					if(targetRegionIndex != regionIndex) regionIndex = -1;
				}
			}
			
			if(!positionsAreThesame) {
				if(regionIndex == -1) {
					// Targets across bands: every renderer is switched off instead of being given
					// new positions.
					for(int i=0;i<this.lineRenderer.Length;i++) {
						if(this.lineRenderer[i].enabled) {
							this.lineRenderer[i].enabled = false;
						}
					}
				} else {
					for(int i=0;i<this.lineRenderer.Length;i++) {
						LineRenderer lr = this.lineRenderer[i];
						if(!lr.enabled) {
							lr.enabled = true;
						}
						lr.SetPosition(0, f);
						for(int j=0;j<t.Length;j++) {
							lr.SetPosition(j+1, t[j]);
						}
					}
				}
			}
		}
	}
}

}
