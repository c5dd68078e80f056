/*
 * Flies the object in a straight line toward a target received through OnHitTarget_AttackTarget,
 * preferring the Spine bone found by the target's DefaultEventHandler and falling back to its root
 * transform. On arrival it destroys itself and spawns explosionPrefab at the final position.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client {

	public class FastTrailToTarget : MonoBehaviour {
		private Vector3 targetPosition;
		/// <summary>
		/// Hides the inherited transform property with a cached reference set in Awake.
		/// </summary>
		private Transform transform;

		[SerializeField]
		private GameObject explosionPrefab;

		[SerializeField]
		private float speed = 90f;

		void Awake() {
			transform = base.transform;
		}

		void OnHitTarget_AttackTarget(GameObject target) {
			if (target == null) {
				Destroy(this.gameObject);
				return;
			}

			var eventHandler = target.GetComponentInChildren<DefaultEventHandler>();
			Transform motionTarget = null;

			if (eventHandler != null) {
				// The aim point is read once, so the trail heads for where the bone was at that
				// moment.
				motionTarget = eventHandler.FindBone("Spine", CommonBones.None);
			}

			if (motionTarget == null) {
                motionTarget = target.transform;
            }

			targetPosition = motionTarget.position;
			transform.LookAt(targetPosition);
		}

		void Update() {
			transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed * Time.deltaTime);
			// MoveTowards returns the target exactly once it is within one step, so exact equality
			// ends the flight.
			if (transform.position == targetPosition) {
				Destroy(this.gameObject);
				if (explosionPrefab != null) {
                    Instantiate(explosionPrefab, transform.position, transform.rotation);
				}
			}
		}
	}
}
