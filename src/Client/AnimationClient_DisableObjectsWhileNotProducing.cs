/*
 * Switches a set of child objects on while the synced workingUnits array has entries, and off when
 * it is null or empty. EvilAwake gathers the objects and applies the current state, and the same
 * method runs again on each synch of id 24073.
 */
using UnityEngine;

namespace Seltalia.Client
{
    internal class AnimationClient_DisableObjectsWhileNotProducing : EvilBehaviour
    {
        private GameObject[] disableObjectsWhileNotProducing;

        [SynchFromAttribute(24073)]
        private GameObject[] workingUnits;

        private bool isCurrentlyProducing
        {
            get { return workingUnits != null && workingUnits.Length > 0; }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();

            // Inactive children are included, so objects that are already switched off are still
            // found and can be re-enabled later.
            DisableWhileNotProducing[] disableObjects = this.GetComponentsInChildren<DisableWhileNotProducing>(true);
            this.disableObjectsWhileNotProducing = new GameObject[disableObjects.Length];
            for (int i = 0; i < disableObjects.Length; i++)
                this.disableObjectsWhileNotProducing[i] = disableObjects[i].gameObject;

            OnIsCurrentlyProducing();
        }

        [SynchFromAttribute(24073)]
        private void OnIsCurrentlyProducing()
        {
            for (int i = 0; i < this.disableObjectsWhileNotProducing.Length; i++)
                this.disableObjectsWhileNotProducing[i].SetActive(isCurrentlyProducing);
        }
    }
}
