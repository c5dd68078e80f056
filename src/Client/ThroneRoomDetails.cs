/*
 * Shows the throne room's heart health and the player's evilness progress toward the next tier.
 * Change events only set a dirty flag, and the next EvilUpdate redraws once, so several changes in
 * one update cause a single redraw. Close unsubscribes from these events and destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client {


	public class ThroneRoomDetails : DetailsContainer, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate {
		[SerializeField]
		private UnityEngine.Object evilnessValue;
		[SerializeField]
		private Image evilnessBar;
		[SerializeField]
		private UnityEngine.Object healthValue;
		[SerializeField]
		private Image healthBar;

		private ThroneRoomClient throneRoom;
		private bool dirty;


		void IEvilUpdate.EvilUpdate() {
			if (dirty) {
				dirty = false;
				UpdateUI();
			}
		}


		private UpgradeToTMPro _evilnessValue { get { return new UpgradeToTMPro(evilnessValue); } }
		private UpgradeToTMPro _healthValue { get { return new UpgradeToTMPro(healthValue); } }


		public override void Init(GameObject go) {
			throneRoom = go.GetComponent<ThroneRoomClient>();
			if (throneRoom != null) {
				throneRoom.Heart.OnHealthChanged += SetDirty;

				PlayerStatsClient playerStats = PlayerStatsClient.Instance;
				if (playerStats != null) {
					playerStats.OnEvilnessChanged += SetDirty;
					playerStats.OnTierChanged += SetDirty;
				}

				// Draws the panel immediately, without waiting for the first change event.
				UpdateUI();
			}
		}


		private void SetDirty() {
			dirty = true;
		}


		private void UpdateUI() {
			if (throneRoom == null) {
				return;
			}

			PlayerStatsClient playerStats = PlayerStatsClient.Instance;
			if (playerStats != null) {
				// float.MaxValue means there is no next tier: only the value is shown and the bar
				// is full. Otherwise, for example, evilness 250 with a next tier of 1000 shows
				// "250 / 1000" and fills the bar to 0.25.
				if (throneRoom.EvilnessNextTier == float.MaxValue) {
					_evilnessValue.s_text(Mathf.RoundToInt(playerStats.Evilness).ToString());
					evilnessBar.fillAmount = 1.0f;
				}
				else {
					_evilnessValue.s_text(Mathf.RoundToInt(playerStats.Evilness) + " / " + Mathf.RoundToInt(throneRoom.EvilnessNextTier));
					evilnessBar.fillAmount = playerStats.Evilness / throneRoom.EvilnessNextTier;
				}
			}

			_healthValue.s_text(Mathf.RoundToInt(throneRoom.Heart.Health) + " / " + Mathf.RoundToInt(throneRoom.Heart.MaxHealth));
			// For example, health 30 of 120 fills the bar to 0.25.
			healthBar.fillAmount = throneRoom.Heart.Health / throneRoom.Heart.MaxHealth;
		}


		public override void Close() {
			if (throneRoom != null && throneRoom.Heart != null) {
				throneRoom.Heart.OnHealthChanged -= SetDirty;
			}

			PlayerStatsClient playerStats = PlayerStatsClient.GetInstance(this, OwnerClient.Myself, false);
			if (playerStats != null) {
				playerStats.OnEvilnessChanged -= SetDirty;
				playerStats.OnTierChanged -= SetDirty;
			}

			Destroy(gameObject);
		}


		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get { return _Debug_Updater; } set { _Debug_Updater = value; } }
	}
}
