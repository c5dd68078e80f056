/*
 * Shows how much currency a carried pickup holds against the local player's carry limit for that
 * pickup type. Init subscribes to the pickup's amount event and draws once; each event only sets a
 * dirty flag, which the per-frame update clears before redrawing. Close unsubscribes before
 * destroying the panel.
 */
using System;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class CarriedCurrencyDetails : DetailsContainer, IEvilUpdate
    {
        [SerializeField]
        private UnityEngine.Object currencyValue;
        [SerializeField]
        private UnityEngine.UI.Image currencyBar;

        private UpgradeToTMPro _currencyValue
        {
            get
            {
                return new UpgradeToTMPro(this.currencyValue);
            }
        }

        private CarriedCurrencyClient carriedCurrency = null;
        private bool dirty = false;

        void IEvilUpdate.EvilUpdate()
        {
            if (this.dirty)
            {
                this.dirty = false;
                this.UpdateUI();
            }
        }

        public override void Init(GameObject go)
        {
            this.carriedCurrency = go.GetComponent<CarriedCurrencyClient>();

            if (this.carriedCurrency != null)
            {
                this.carriedCurrency.OnAmountChanged += this.SetDirty;
                this.UpdateUI();
            }
        }

        private void SetDirty()
        {
            this.dirty = true;
        }

        private void UpdateUI()
        {
            if (this.carriedCurrency != null)
            {
                // Starts as the carried amount, so without a pickup component, player stats or a
                // matching type the label shows the amount on both sides.
                float maximum = this.carriedCurrency.Amount;
                var carriedCurrency = this.carriedCurrency.GetComponent<EvilHandPickupClient>();
                // The limit comes from the local player's stats, chosen by the pickup type below.
                var playerStats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Myself);
                if (carriedCurrency != null && playerStats != null)
                {
                    switch (carriedCurrency.pickupType)
                    {
                        case EvilHandPickupTypeEn.Beer: maximum = playerStats.CarryMaxBeer; break;
                        case EvilHandPickupTypeEn.Gold: maximum = playerStats.CarryMaxGold; break;
                        case EvilHandPickupTypeEn.Mana: maximum = playerStats.CarryMaxMana; break;
                        case EvilHandPickupTypeEn.Toolbox: maximum = playerStats.CarryMaxToolbox; break;
                    }
                }

                // With 12.6 carried and a gold limit of 50, the label reads 13 / 50 and the bar
                // fills about 0.25.
                this._currencyValue.s_text(Mathf.RoundToInt(this.carriedCurrency.Amount) + " / " + Mathf.RoundToInt(maximum));
                this.currencyBar.fillAmount = this.carriedCurrency.Amount / maximum;
            }
        }

        public override void Close()
        {
            if (this.carriedCurrency != null)
            {
                this.carriedCurrency.OnAmountChanged -= this.SetDirty;
            }

            UnityEngine.Object.Destroy(this.gameObject);
        }
    }
}
