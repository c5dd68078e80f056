/*
 * Tracks, per owner, which GUI panels are enabled and the tutorial marker's target entity and
 * flags, syncing the marker state to clients. After creation every panel type has an entry, and on
 * reload the stored states are sent to the client again.
 */
using UnityEngine;
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof(RTutorialManagerClient))]
    public class TutorialManager : ManagerComponent<TutorialManager>, IComponentCreationCallback
    {
        [Persist]
        private Dictionary<GUIPanelType, bool> activePanels = null;
        [Persist, Synch]
        private Entity tutorialMarkerDynamicTarget = null;
        [Persist, Synch]
        private List<string> tutorialMarkerFlags = new List<string>();

        /// <summary>
        /// ServerUtils.Set with the sync id stores the value and marks it for sync.
        /// </summary>
        public Entity TutorialMarkerDynamicTarget { get { return tutorialMarkerDynamicTarget; } set { ServerUtils.Set(this, 40217, ref tutorialMarkerDynamicTarget, value); } }
        /// <summary>
        /// The whole flag list is resent after each change; duplicates are allowed, and Remove
        /// drops only the first match.
        /// </summary>
        public void AddTutorialMarkerFlag(string flag) { tutorialMarkerFlags.Add(flag); Dirty_TutorialManager.TutorialMarkerFlags(this, tutorialMarkerFlags); }
        public void RemoveTutorialMarkerFlag(string flag) { tutorialMarkerFlags.Remove(flag); Dirty_TutorialManager.TutorialMarkerFlags(this, tutorialMarkerFlags); }


        public void OnEndCreate(bool isNewCreated)
        {
            GUIPanelType[] types = (GUIPanelType[])System.Enum.GetValues(typeof(GUIPanelType));
            // A new manager, or one loaded without panel data, starts with every panel active;
            // this branch sends nothing to the client.
            if (isNewCreated || activePanels == null)
            {
                activePanels = new Dictionary<GUIPanelType, bool>();
                for (int i = 0; i < types.Length; i++)
                {
                    activePanels.Add(types[i], true);
                }
            }
            else
            {
                for (int i = 0; i < types.Length; i++)
                {
                    bool active;
                    if (!activePanels.TryGetValue(types[i], out active))
                        active = true;
                    SetPanelActive(types[i], active);
                }
            }
        }

        public void SetPanelActive(GUIPanelType panel, bool active)
        {
            // The indexer adds or overwrites, so a panel type absent from the dictionary is
            // accepted.
            activePanels[panel] = active;
            RTutorialManagerClient.SetPanelActive(this, Entity.Owner, panel, active);
        }
    }
}
