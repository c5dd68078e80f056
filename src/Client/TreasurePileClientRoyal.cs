/*
 * Royal treasure pile whose visual also depends on the player's tier. It refreshes when the local
 * throne room reports a tier change.
 */
namespace Seltalia.Client
{
    [VisualRepresentationLabel(typeof(VisRepLabel))]
    public class TreasurePileClientRoyal : TreasurePileClient
    {
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            ThroneRoomClient throne = ThroneRoomClient.GetInstance(OwnerClient.Myself);
            if (throne != null)
                throne.OnTierChangedCallback.AddListener(UpdateVisualization);
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();

            ThroneRoomClient throne = ThroneRoomClient.GetInstance(OwnerClient.Myself);
            if (throne != null)
                throne.OnTierChangedCallback.RemoveListener(UpdateVisualization);
        }

        /// <summary>
        /// The index is bucket × 3 + tier − 1, matching VisRepLabel's three tiers per bucket, and
        /// the bucket test is strict, unlike the base. With levels 0, 50 and 100 and tier 2: gold 0
        /// falls in bucket 1, giving index 4 (Tier2_Low); gold 120 falls in bucket 3, giving index
        /// 10 (Tier2_High).
        /// </summary>
        protected override int FindVisualizationRepresentation()
        {
            for (int i = 0; i < visualizationLevels.Length; i++)
                if (gold < visualizationLevels[i])
                    return i * 3 + ManagerBehaviour<PlayerStatsClient>.Instance.Tier - 1;

            return visualizationLevels.Length * 3 + ManagerBehaviour<PlayerStatsClient>.Instance.Tier - 1;
        }

        private enum VisRepLabel
        {
            Tier1_Empty,
            Tier2_Empty,
            Tier3_Empty,
            Tier1_Low,
            Tier2_Low,
            Tier3_Low,
            Tier1_Medium,
            Tier2_Medium,
            Tier3_Medium,
            Tier1_High,
            Tier2_High,
            Tier3_High,
            Tier1_Full,
            Tier2_Full,
            Tier3_Full,
        }
    }
}
