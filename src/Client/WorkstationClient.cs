/*
 * Client mirror of one workstation inside a room. Its synced fields carry its production, unit
 * limit, research item and UI priority. The WorkingUnits setter raises a change event and starts
 * or stops a looping production sound as the crew goes from empty to non-empty and back. While
 * enabled, it listens to buff changes and reports only those that affect its own units. When its
 * asset link is created, it hands itself to the floor visualization of the room found under its
 * position.
 */
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using SeltaliaAsync.Evil;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [RPCTarget()]
    public class WorkstationClient : EvilBehaviour, IAssetLinkCallbacks
    {
        [SerializeField]
        WorkstationDetails workstationDetails;

        [NonSerialized]
        [SynchFrom(36224)]
        public float producedCurrency;

        [NonSerialized]
        [SynchFrom(791)]
        public int maxWorkingUnits;

        public event Action OnWorkingUnitsChanged;
        GameObject[] workingUnits = new GameObject[0];
        [SynchFrom(24073)]
        public GameObject[] WorkingUnits
        {
            get
            {
                return workingUnits;
            }
            set
            {
                // A null value is stored as an empty array, so the getter never returns null after
                // a set. The event fires on every set, but the sound changes only on a transition.
                // Going from no units to some starts the loop, stopping any old handle first, and
                // going from some units to none stops it.
                bool hadUnits = workingUnits != null && workingUnits.Length > 0;
                workingUnits = value ?? new GameObject[0];
                bool hasUnits = workingUnits != null && workingUnits.Length > 0;
                if (OnWorkingUnitsChanged != null)
                    OnWorkingUnitsChanged();

                if (!hadUnits && hasUnits)
                {
                    if (playingSound != null)
                        SoundManager.StopSound(playingSound);
                    playingSound = SoundManager.PlaySound(gameObject, productionSound, true);
                }
                else if (hadUnits && !hasUnits && playingSound != null)
                {
                    SoundManager.StopSound(playingSound);
                    playingSound = null;
                }
            }
        }

        [SerializeField]
        public Sprite workstationIcon;

        public string productionSound;

        [NonSerialized]
        PlaySoundResult playingSound;

        public WorkstationDetails WorkstationDetails
        {
            get
            {
                return workstationDetails;
            }
        }

        public event Action OnCurrentlyResearchingChanged;

        [NonSerialized]
        [SynchFrom(26550, false)]
        public ProducedResearchItemClient currentlyResearching;

        [SynchFrom(26550, false)]
        void CurrentlyResearchingChanged()
        {
            if (OnCurrentlyResearchingChanged != null)
                OnCurrentlyResearchingChanged();
        }

        /// <summary>
        /// A negative value makes RoomWithWorkstationsClient ignore attempts to select this
        /// station.
        /// </summary>
        [NonSerialized]
        [SynchFrom(14947)]
        public int uiPriority;

        public event Action OnWorkingUnitsMotivationChanged;

        /// <summary>
        /// Ignores buff changes on entities that are not among this station's working units.
        /// </summary>
        void WorkingUnitsMotivationChanged(GameObject buffedEntity)
        {
            if (OnWorkingUnitsMotivationChanged != null && workingUnits.Contains(buffedEntity))
                OnWorkingUnitsMotivationChanged();
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            BuffManagerClient.AppliedBuffsChanged += WorkingUnitsMotivationChanged;
        }

        /// <summary>
        /// Unsubscribes and stops the production sound, so a disabled station leaves no loop
        /// playing.
        /// </summary>
        protected override void OnEvilDisable()
        {
            BuffManagerClient.AppliedBuffsChanged -= WorkingUnitsMotivationChanged;
            if (playingSound != null)
                SoundManager.StopSound(playingSound);
            playingSound = null;
            base.OnEvilDisable();
        }

        /// <summary>
        /// Resolves the room from the tile under this station and returns early when no room or no
        /// RoomFloorVisualization is found.
        /// </summary>
        public void OnAssetLinkCreated(AssetLink owner, GameObject instance)
        {
            var room = RoomClient.Get(transform.position.ToTile());
            if (!room)
                return;
            var visualization = room.GetComponent<RoomFloorVisualization>();
            if (!visualization)
                return;
            visualization.ReplaceInteractable(gameObject);
        }
    }
}
