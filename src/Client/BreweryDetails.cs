/*
 * Shows a brewery's efficiency and barrel stock as text and fill bars, plus its workstations
 * through the base container. Init finds the BreweryClient on the given object, subscribes to its
 * change events and draws once. Later events only set the dirty flag, and the per-frame update
 * redraws at most once per frame while the flag is set. Close removes the subscriptions before
 * destroying this panel, so events from a brewery that outlives it stop reaching it.
 */
using System;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class BreweryDetails : WorkstationDetailsContainer, IEvilUpdate
    {
        [SerializeField]
        private UnityEngine.Object efficiencyValue;
        [SerializeField]
        private UnityEngine.UI.Image efficiencyBar;
        [SerializeField]
        private UnityEngine.Object beerValue;
        [SerializeField]
        private UnityEngine.UI.Image beerBar;

        private UpgradeToTMPro _efficiencyValue
        {
            get
            {
                return new UpgradeToTMPro(this.efficiencyValue);
            }
        }

        private UpgradeToTMPro _beerValue
        {
            get
            {
                return new UpgradeToTMPro(this.beerValue);
            }
        }

        private BreweryClient brewery = null;

        protected override RoomWithWorkstationsClient Room
        {
            get
            {
                return this.brewery;
            }
        }

        protected override WorkstationClient[] Workstations
        {
            get
            {
                return this.brewery == null ? null : this.brewery.Workstations;
            }
        }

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
            // Fetched before base.Init, so the Room and Workstations overrides return this brewery
            // from that point on.
            this.brewery = go.GetComponent<BreweryClient>();

            base.Init(go);

            if (this.brewery != null)
            {
                this.brewery.OnEfficiencyFactorChanged += this.SetDirty;
                this.brewery.OnBarrelCountChanged += this.SetDirty;
                this.brewery.OnWorkstationsChanged += this.OnWorkstationsChanged;
                // Handles the current workstation array once with null as the first argument;
                // Close makes the mirror call with the two arguments swapped.
                this.OnWorkstationsChanged(null, this.brewery.Workstations);

                this.UpdateUI();
            }
        }

        private void UpdateUI()
        {
            if (this.brewery != null)
            {
                this._efficiencyValue.s_text(LocaManager.FormatPercentFactor(this.brewery.DisplayedEfficiencyFactor));
                this.efficiencyBar.fillAmount = this.brewery.DisplayedEfficiencyFactor;
                this._beerValue.s_text(this.brewery.BarrelCount + " / " + Mathf.RoundToInt(this.brewery.Capacity));
                // Barrels over capacity as the bar fraction; for example 6 barrels at capacity 8
                // fills 0.75, and the label reads 6 / 8.
                this.beerBar.fillAmount = this.brewery.BarrelCount / this.brewery.Capacity;

                this.UpdateWorkstations();
            }
        }

        public override void Close()
        {
            base.Close();
            
            if (this.brewery != null)
            {
                this.brewery.OnEfficiencyFactorChanged -= this.SetDirty;
                this.brewery.OnBarrelCountChanged -= this.SetDirty;
                this.brewery.OnWorkstationsChanged -= this.OnWorkstationsChanged;
                this.OnWorkstationsChanged(this.brewery.Workstations, null);
            }

            UnityEngine.Object.Destroy(this.gameObject);
        }
    }
}
