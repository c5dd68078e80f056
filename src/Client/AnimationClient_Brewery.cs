/*
 * Shows and hides a spawned empty-barrel object, plus an optional named child effect, based on
 * synced workplace state. EvilAwake instantiates the barrel under the output spawn point, finds
 * the effect child and applies the current state once. OnAfterPropertySynch starts a delayed
 * respawn coroutine when the barrel should show but is hidden. RemoveBarrel hides both objects and
 * cancels any pending respawn. The shared waitingForBarrelRespawn flag keeps at most one respawn
 * pending.
 */
using System;
using System.Collections;
using Seltalia;
using UnityEngine;

namespace Seltalia.Client
{
    public class AnimationClient_Brewery : EvilBehaviour, ISynchDataUpdate
    {
        [SerializeField] private Transform productionOutputSpawnLocation;
        [SerializeField] private Transform emptyBarrelPrefab;
        [SerializeField] private string emptyBarrelFillName;
        /// <summary>
        /// Delay in seconds before a hidden barrel reappears. With zero or less there is no yield,
        /// so the coroutine finishes inside the StartCoroutine call itself.
        /// </summary>
        [SerializeField] private float timeUntilBarrelRespawn = 0.5f;

        private GameObject emptyBarrelFillParticleSystem;

        [SynchFromAttribute(60448)]
        private int workplaceFlags;

        [NonSerialized]
        private GameObject emptyBarrel;

        [SynchFromAttribute(36224)]
        private float producedCurrency;

        [SynchFromAttribute(24073)]
        private GameObject[] workingUnits;

        private bool waitingForBarrelRespawn;

        private bool isCurrentlyProducing
        {
            get { return workingUnits != null && workingUnits.Length > 0; }
        }

        [SynchFromAttribute(924)]
        private void OnProducedCurrencyChanged(bool o, bool n)
        {
            if (n == false && o == true)
                RemoveBarrel();
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();

            if (emptyBarrelPrefab != null)
                emptyBarrel =
                    EvilBehaviour.Instantiate(emptyBarrelPrefab, productionOutputSpawnLocation).
                        gameObject;
            else
                Warn(this, "Missing Empty Barrel Prefab");

            if (!string.IsNullOrEmpty(emptyBarrelFillName))
            {
                Transform t = base.transform.FindChildRecursive(emptyBarrelFillName);
                emptyBarrelFillParticleSystem = t == null ? null : t.gameObject;
            }

            OnAfterPropertySynch();
        }

        public void OnAfterPropertySynch()
        {
            // The barrel is wanted once at least one whole unit of currency is stored or any
            // workplace flag bit is set. For example, 0.9 currency with flags 0 leaves it hidden.
            bool shouldBeActive = producedCurrency >= 1 || workplaceFlags > 0;
            bool active = emptyBarrel.activeSelf;
            // The hide branch is reached only when this test fails and the barrel is active. So an
            // active barrel is hidden whenever workingUnits is null or empty, even if
            // shouldBeActive holds.
            if (shouldBeActive && !active && !waitingForBarrelRespawn)
            {
                waitingForBarrelRespawn = true;
                // Started by name because RemoveBarrel cancels it with StopCoroutine(string),
                // which only stops coroutines started by that name.
                StartCoroutine("RespawnEmptyBarrel");
            }
            else if (active && !isCurrentlyProducing)
                RemoveBarrel();
        }

        private void RemoveBarrel()
        {
            if (waitingForBarrelRespawn)
                StopCoroutine("RespawnEmptyBarrel");
            waitingForBarrelRespawn = false;
            this.emptyBarrel.SetActive(false);
            if (emptyBarrelFillParticleSystem != null)
                emptyBarrelFillParticleSystem.SetActive(false);
        }

        private IEnumerator RespawnEmptyBarrel()
        {
            if (timeUntilBarrelRespawn > 0)
                yield return new WaitForSeconds(timeUntilBarrelRespawn);
            waitingForBarrelRespawn = false;
            this.emptyBarrel.SetActive(true);
            if (emptyBarrelFillParticleSystem != null)
                emptyBarrelFillParticleSystem.SetActive(true);
        }
    }
}
