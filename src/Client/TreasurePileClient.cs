/*
 * Shows a treasure pile at a visual level chosen from its synced gold. It plays a sound when gold
 * rises and allows pickup only while it holds gold.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class TreasurePileClient : EvilBehaviour, IEvilHandPickupCheck
    {
        [System.NonSerializedAttribute]
        [SynchFrom(5477)]
        private float capacity;
        protected float gold;
        [System.NonSerializedAttribute]
        private VisualRepresentationController controller;
        [SerializeField]
        protected float[] visualizationLevels = new float[] { 0, 50, 100 };

        [SynchFrom(31598)]
        private float Gold
        {
            get { return gold; }
            // Sync writes through this setter; only an increase plays the dump sound.
            set {
                if(gold < value) {
                    SoundManager.PlaySound(this.gameObject, "gold_dump", false);
                }
                gold = value;
            }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();
            controller = GetComponent<VisualRepresentationController>();
        }

        [SynchFrom(5477)]
        [SynchFrom(31598)]
        public void UpdateVisualization()
        {
            controller.SetRepresentation(FindVisualizationRepresentation());
        }

        /// <summary>
        /// Returns the index of the first level that gold does not exceed, or the level count if it
        /// exceeds them all. With levels 0, 50 and 100: gold 0 gives 0, 50 gives 1, 75 gives 2, and
        /// 150 gives 3.
        /// </summary>
        protected virtual int FindVisualizationRepresentation()
        {
            for (int i = 0; i < visualizationLevels.Length; i++)
                if (gold <= visualizationLevels[i])
                    return i;

            return visualizationLevels.Length;
        }

        public bool CanPickup()
        {
            return gold > 0;
        }
    }
}
