/*
 * Shows a pile as a row of child marker objects, switching on as many as the synced amount allows,
 * and lets an RPC stage a one-shot visual for the next marker to appear. EvilStart gathers the
 * markers, hides them and sorts them by name, then OnCurrentChanged turns markers on or off
 * whenever the synced current value changes. Each toggled marker gets its representation from
 * InitRepresentationAt. That uses the staged upcomingVariation when it was recorded in the same
 * server frame, and a random one otherwise. SetUpcomingVisualization stages that variation from
 * the source object's animation prop and applies it to the last active marker at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using UnityEngine;
using Seltalia.Shared;
using Object = UnityEngine.Object;

namespace Seltalia.Client
{
    /// <summary>
    /// A pile of gold, goblets, etc.
    /// Shows the "current" transaction unit, and also allows to specify an "upcoming" transaction unit, 
    /// for which a visual representation is already created, before the actual logic up to the server takes place.
    /// </summary>
    public class CollectiblePileClient : EvilBehaviour
    {
        /// <summary>
        /// Snapshot of where a collectible should appear to come from: the server frame it was
        /// taken in, a world pose and a representation index. InitRepresentation uses it only
        /// during that same frame.
        /// </summary>
        private class UpcomingVariationInfo
        {
            public int Frame;
            public Vector3 Position;
            public Quaternion Rotation;
            public int Variation;
        }

        /// <summary>
        /// Marker objects in ascending name order. This is null until EvilStart runs, which
        /// OnCurrentChanged and SetUpcomingVisualization both check for.
        /// </summary>
        [NonSerializedAttribute]
        GameObject[] positions;

        /// <summary>
        /// Synced amount that decides how many markers are shown; it may be fractional or out of
        /// range, see OnCurrentChanged.
        /// </summary>
        [SynchFromAttribute(0x7B6E)]
        float current;

        [SynchFromAttribute(0x5BA8)]
        int variation;

        /// <summary>
        /// Pending visual from SetUpcomingVisualization, cleared once applied or replaced by the
        /// next RPC.
        /// </summary>
        UpcomingVariationInfo upcomingVariation;

        protected override void EvilStart()
        {
            base.EvilStart();

            // The pile itself takes its representation from the synced variation before the
            // markers are set up.
            VisualRepresentationController c = GetComponent<VisualRepresentationController>();
            if(c != null)
                c.SetRepresentation(variation);

            List<GameObject> spawnPositions = new List<GameObject>();
            // Markers start hidden, so the first OnCurrentChanged call activates the needed ones
            // and initialises each of them.
            foreach (var marker in GetComponentsInChildren<CollectiblePositionMarker>())
            {
                spawnPositions.Add(marker.gameObject);
                marker.gameObject.SetActive(false);
            }
            spawnPositions.Sort((p1, p2) => p1.name.CompareTo(p2.name)); //more coins last

            positions = spawnPositions.ToArray();

            OnCurrentChanged();
        }

        [SynchFromAttribute(0x7B6E)]
        void OnCurrentChanged()
        {
            if (positions == null || positions.Length == 0) return;

            // Clamping to Length - 1 means the last marker never turns on. Example with 5 markers:
            // current 2.5 shows indices 0 to 2, current 10 clamps to 4 and shows 0 to 3, and
            // current -1 shows none.
            float actualCurrent = Mathf.Clamp(current, 0, positions.Length - 1);

            for (int i = 0; i < positions.Length; i++)
            {
                bool targetState = i < actualCurrent;
                // Markers already in the wanted state keep their representation. Only changed ones
                // are re-initialised, whether they were turned on or off.
                if (positions[i].activeSelf == targetState)
                    continue;

                positions[i].SetActive(targetState);
                InitRepresentationAt(i);
            }
        }

        void InitRepresentationAt(int index)
        {
            // The representation controller may sit on the marker itself or on the instance its
            // AssetLink spawned; the instance is tried only when the marker has none.
            var visualController = positions[index].GetComponent<VisualRepresentationController>();

            if (visualController == null)
            {
                //LOLFIX to fix coins seem to be started in ready mode (?!) and skip their thing:
                var assetLink = positions[index].GetComponent<AssetLink>();
                if (assetLink != null && assetLink.GetAssetInstance() != null)
                    visualController = assetLink.GetAssetInstance().GetComponent<VisualRepresentationController>();
            }

            // Without a usable staged variation, a random index within the controller's
            // representation count is picked.
            if (visualController != null && !InitRepresentation(visualController))
            {
                visualController.SetRepresentation(global::RandomUtil.Next(visualController.representations.Length));
            }
        }

        bool InitRepresentation(VisualRepresentationController r)
        {
            // Staged info counts only in the server frame it was recorded in; a change in a later
            // frame falls back to a random representation.
            if (upcomingVariation == null || ServerTime.ServerFrameNumber != upcomingVariation.Frame)
                return false;

            r.SetRepresentation(upcomingVariation.Variation);

            var controlee = r.AssetLink.GetAssetInstance();
            var visualTransform = controlee == null ? null : controlee.transform;
            if (visualTransform != null)
            {
                // Keep the marker's resting local pose, jump to the source's world pose, then
                // animate back to the rest pose over 0.3 seconds so the item appears to fly onto
                // the pile.
                Vector3 startPos = visualTransform.localPosition;
                Quaternion startRot = visualTransform.localRotation;

                visualTransform.position = upcomingVariation.Position;
                visualTransform.rotation = upcomingVariation.Rotation;

                StartCoroutine(visualTransform.LocalMoveTo(startPos, startRot, 0.3f));
            }

            // Consumed here, so a second marker set up in the same frame does not reuse it.
            upcomingVariation = null;
            return true;
        }

        [RPCTarget]
        void SetUpcomingVisualization(UpcomingCurrencyVariationInfo info)
        {
            // Any earlier staging is dropped first, so every early return leaves nothing pending.
            upcomingVariation = null;

            var from = NOMClient.Instance.GetClientGameObject(info.FromTargetId);
            if (from == null) return;

            Vector3 position;
            Quaternion rotation;

            int variation;
            var animationPropsManager = from.GetComponent<AnimationPropsManager>();
            if (animationPropsManager != null)
            {
                if (!animationPropsManager.FindPositionAndVariation(info.AnimationProp, out position, out rotation, out variation))
                {
                    return;
                }
            }
            else
            {
                return;
            }
            // A zero position is treated as having no usable source pose, and nothing is staged.
            if (position == Vector3.zero)
            {
                upcomingVariation = null;
            }else
            {
                upcomingVariation = new UpcomingVariationInfo()
                {
                    Frame = ServerTime.ServerFrameNumber,
                    Position = position,
                    Rotation = rotation,
                    Variation = variation
                };
            }

            if (positions != null)
            {
                // Re-initialise the last active marker straight away. When nothing was staged,
                // this gives it a new random representation.
                for (int i = positions.Length - 1; i >= 0; i--)
                {
                    if (positions[i].activeSelf) //find last active marker
                    {
                        InitRepresentationAt(i);
                        break;
                    }
                }
            }
        }

    }
}
