/*
 * Shows a treasury's current gold against its capacity as rounded text and a fill bar. Init
 * subscribes to both gold events, which only mark the view dirty. EvilUpdate redraws once per
 * dirty period, and Close unsubscribes before destroying the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class TreasuryDetails : DetailsContainer, IEvilUpdate
	{
		[SerializeField]
		private UnityEngine.Object goldValue;
		[SerializeField]
		private Image goldBar;
		
		private TreasuryClient treasury;
		private bool dirty;
		
		void IEvilUpdate.EvilUpdate ()
		{
			if (dirty) {
				dirty = false;
				UpdateUI ();
			}
		}
		
		UpgradeToTMPro _goldValue
		{
			get { return new UpgradeToTMPro (goldValue); }
		}
		
		public override void Init (GameObject go)
		{
			treasury = go.GetComponent<TreasuryClient> ();
			if (treasury != null) {
				treasury.OnCurrentGoldChanged += OnGoldChanged;
				treasury.OnGoldCapacityChanged += OnGoldChanged;
				UpdateUI ();
			}
		}
		
		private void OnGoldChanged ()
		{
			dirty = true;
		}
		
		private void UpdateUI ()
		{
			if (treasury != null) {
				_goldValue.s_text(Mathf.RoundToInt (treasury.CurrentGold) + " / " + Mathf.RoundToInt (treasury.GoldCapacity));
				// Fill is the raw ratio: 250 gold of 1000 capacity fills a quarter of the bar.
				goldBar.fillAmount = (treasury.CurrentGold / treasury.GoldCapacity);
			}
		}
		
		public override void Close ()
		{
			if (treasury != null) {
				treasury.OnCurrentGoldChanged -= OnGoldChanged;
				treasury.OnGoldCapacityChanged -= OnGoldChanged;
			}
			UnityEngine.Object.Destroy (gameObject);
		}
	}
}
