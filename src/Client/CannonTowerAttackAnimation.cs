/*
 * Fires a cannon ball when the tower attacks. A trigger fetched after a property sync starts a
 * coroutine that plays the Animation closest to the current partner, waits timeUntilEffect
 * seconds, then spawns the projectile there with a FastTrailToTarget and hands it the partner.
 */
using System;
using Seltalia.Shared;
using UnityEngine;
using System.Collections;

namespace Seltalia.Client {
	class CannonTowerAttackAnimation : EvilBehaviour, ISynchDataUpdate {
		[SerializeField]
		GameObject cannonBallPrefab;
		public float timeUntilEffect = 0.6f;
		Animation[] shootHoles;
		private SageControllerHelper helper;
		[SynchFrom(64656)]
		GameObject currentAnimationPartner;
		protected override void EvilAwake() {
			base.EvilAwake();
			this.helper = this.GetOrAddComponent<SageControllerHelper>();
			this.helper.UpdateProperties = new Action(this.OnAfterPropertySynch);
			this.shootHoles = base.GetComponentsInChildren<Animation>();
		}
		public void OnAfterPropertySynch() {
			if (this.helper.FetchAttackTrigger() != -1) {
				base.StartCoroutine(this.Trigger_attack());
			}
		}
		/// <summary>
		/// The partner is read again after the wait, so a change during the delay redirects the
		/// projectile.
		/// </summary>
		IEnumerator Trigger_attack() {
			var shootHole = this.shootHoles.MinItem(b => b.transform.position.Distance2DSq(this.currentAnimationPartner.transform.position));
			shootHole.Play();
			yield return new WaitForSeconds(this.timeUntilEffect);
			GameObject shootProjectile = (GameObject)Instantiate(this.cannonBallPrefab, shootHole.transform.position, shootHole.transform.rotation);
			shootProjectile.GetOrAddComponent<FastTrailToTarget>();
			shootProjectile.SendMessage("OnHitTarget_AttackTarget", this.currentAnimationPartner, SendMessageOptions.DontRequireReceiver);
		}
	}
}
