using UnityEngine;
using Shared=Seltalia.Shared;

namespace Seltalia.Client
{
    public class TeleporterClient : EvilBehaviour
	{
		[System.NonSerialized]
		AssetLink assetLink;

		void OwnerChanged(EntityReference sender, Shared.OwnerEn oldOwner, Shared.OwnerEn newOwner)
		{
			// Portal selection:
			// The overridden evil model wins. If this is not available, find the portal with the same faction and same affiliation.
			// If this is still not available, use the good AI model.

			if(!OwnerClient.IsOwnerHuman(newOwner) && !OwnerClient.IsOwnerEvil(newOwner))
			{
				assetLink.Asset = goodAI;
			}
			else if(evil != null)
			{
				assetLink.Asset = evil;
			}
			else
			{
				var stats = ManagerBehaviour<PlayerStatsClient>.GetInstance(this, newOwner, false);

				var isInside = EvilTerrain.GetClosestTerrain(transform.position) is InsideTerrain;
				// Without stats for the owner, the good AI model is used as the fallback.
				assetLink.Asset = stats != null ? ConstantsClient.Instance.GetPortalVisual(stats.CurrentFaction, isInside) : goodAI;
			}

			// Rebuilds the visual after every Asset change so the shown model follows the owner.
			assetLink.InitAssetLinkInThis();
		}

		public GameObject goodAI;

		public GameObject evil;

		protected override void EvilStart()
		{
			base.EvilStart();

			assetLink = gameObject.GetOrAddComponent<AssetLink>();

			// Requires an EntityReference on the parent; the assert only logs, and a missing one
			// throws at the subscribe below.
			var reference = transform.parent.GetComponent<EntityReference>();
			LoggingBase<UnityEngine.Object>.Assert(this, reference != null, "Teleporter has wrong setup");

			reference.OwnerChanged += OwnerChanged;

			var vrc = GetComponent<VisualRepresentationController>();
			LoggingBase<UnityEngine.Object>.Assert(this, vrc == null, "Teleporter should not have a VisualRepresentationController");
			if(vrc != null)
				Destroy(vrc);

			// Called once by hand with the current owner so the initial look is set without
			// waiting for a change.
			OwnerChanged(reference, reference.Owner, reference.Owner);
		}
	}
}
