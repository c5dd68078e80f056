/*
 * Feeds game data into the arena states: trainee follows whether the synced trainee object exists,
 * and each VisualController hit fires Trigger_hit.
 */
using UnityEngine;

namespace Seltalia.Client {
	[AddComponentMenu("Sage/Game/ArenaSage_GameController")]
	public class ArenaSage_GameController : ArenaSage_BaseController {
		[SynchFrom(18833)]
		private void OnTraineeChanged(GameObject trainee) {
			this.trainee = trainee;
		}
        private void Awake() {
			base.Awake();
			this.GetOrAddComponent<VisualController>().OnGotHit += (s) => this.Trigger_hit();
		}
	}
}
