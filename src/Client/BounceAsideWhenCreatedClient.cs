/*
 * Moves a newly started object from its position toward the synced bounce target over the ground,
 * lifting it by the curve's height each frame; a zero target skips the move.
 */
using UnityEngine;
using System.Collections;

namespace Seltalia.Client {
	class BounceAsideWhenCreatedClient : EvilBehaviour {
		public AnimationCurve bounceCurve;
		[SynchFrom(22994, false)]
		Pos bounceTargetPosition;
		protected override void EvilStart() {
			base.EvilStart();
			this.StartCoroutine("Start_Coroutine");
		}
		IEnumerator Start_Coroutine() {
			if (this.bounceTargetPosition == Pos.Zero) {
				yield break;
			}
			if (this.bounceCurve == null || this.bounceCurve.keys.Length == 0) {
				// With no keys the default is a flat one-second curve, so the object slides
				// without lifting.
				this.bounceCurve = new AnimationCurve(new Keyframe[] {
					new Keyframe (0f, 0f),
					new Keyframe (1f, 0f)
				});
			}
			// The last key's time is the duration in seconds; a last key at 1.5 makes the move
			// last about 1.5 seconds.
			float bounceCurveMax = this.bounceCurve.keys[this.bounceCurve.keys.Length - 1].time;
			Vector3 startPos = this.transform.position;
			Vector3 endPos = this.bounceTargetPosition.ToVector3Ground();
			float t = 0f;
			while (t < bounceCurveMax) {
				float height = this.bounceCurve.Evaluate(t);
				Vector3 ground = Picking.GetGroundPosition(Vector3.Slerp(startPos, endPos, t / bounceCurveMax));
				this.transform.position = ground + Vector3.up * height;
				yield return null;
				t += Time.deltaTime;
			}
		}
	}
}
