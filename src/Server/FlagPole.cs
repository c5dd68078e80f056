/*
 * Lets units capture the sector a flag pole stands in. A circle sensor adds eligible units
 * entering the capture radius to the capturers list and removes them when they leave or die, while
 * the blocked flag records whether the group present may capture at all. Update then moves the
 * synchronised state between Owned and Stealing, counts down the remaining capture time and
 * finally sets the sector owner. Guarded reports through IGuardedReciver whether living guards
 * still hold the pole, which suspends capture; in single player, killing the last guard hands the
 * sector over at once. The pole's own owner follows the sector's OwnerChanged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class FlagPole : IComponent, IComponentCreationCallback, IComponentUpdate, Guarded.IGuardedReciver
    {
        [Persist] private PhxSensor Sensor;
        private Sector sector;

        /// <summary>
        /// Owned or Stealing; the Update switch handles only these two states, and every other path
        /// falls back to Owned.
        /// </summary>
        [Synch] private FlagState _state;

        /// <summary>
        /// Seconds left in the current steal; Update lowers it by AI.DeltaTime while capture
        /// continues.
        /// </summary>
        [Synch] private float _remainingCaptureTime;
        /// <summary>
        /// True when the units in the radius may not capture: their owners are mixed, or the first
        /// capturer is an AI owner missing from whitelistedAIPlayers.
        /// </summary>
        private bool blocked;

        [Description("Internal state: are we currently guarded? Stores whether we currently have living guards and thus can't be captured.")]
        [Persist][Hidden]
        bool isCurrentlyGuarded;

        /// <summary>
        /// OnEndCreate reloads this from Constants on every create, so the 5 only holds until then
        /// and the field is not serialized.
        /// </summary>
        [NonSerialized]
        [Synch]
        private float secondsToCapture = 5;

        /// <summary>
        /// Units inside the sensor radius that count toward capture; capturers[0] decides which
        /// owner is capturing. The list is not persisted.
        /// </summary>
        private List<Entity> capturers = new List<Entity>();

        /// <summary>
        /// AI owners treated like humans, both when capturing and when killing the last guard in
        /// single player.
        /// </summary>
        [Persist]
        private List<OwnerEn> whitelistedAIPlayers = new List<OwnerEn>();

        #region IComponent

        public Entity Entity { get; private set; }

        public Sector Sector
        {
            get { return sector; }
        }

        private FlagState State
        {
            get { return _state; }
            set { ServerUtils.Set(this, 0xFF67, ref _state, value); }
        }

        public bool IsBeingCaptured { get { return _state == FlagState.Stealing; } }

        #endregion

        #region RemainingCaptureTime

        private float RemainingCaptureTime
        {
            get { return _remainingCaptureTime; }
            set
            {
                _remainingCaptureTime = value;
                // Going through the property also marks the value dirty via Dirty_FlagPole;
                // assigning _remainingCaptureTime directly would skip that.
                Dirty_FlagPole.RemainingCaptureTime(this, value);
            }
        }

        #endregion

        #region IComponentCreationCallback

        public void OnEndCreate(bool isNewCreated)
        {
            // Runs on every create, including loads, because sector is not persisted.
            sector = RegionSectors.GetSector(Entity.Location.Position);

            DebugUtils.Assert(sector != null, "Flag pole is useless, because there are no sectors!");

            secondsToCapture = Constants.Instance.flagPoleSecondsToCapture;
            Dirty_FlagPole.SecondsToCapture(this, secondsToCapture);

            // Owner sync, event subscription and sensor wiring happen only on first creation.
            // Sensor is persisted, so an existing sensor is reused rather than replaced.
            if (isNewCreated)
            {
                Entity.Owner = sector.Owner;
                sector.OwnerChanged += OwnerChanged;
                if (Sensor == null)
                    Sensor = new PhxCircleSensor(Constants.Instance.flagPoleCaptureRadius);
                Sensor.SetParent(this);
                Sensor.SensorEntered.Register(TriggerEnter);
                Sensor.SensorLeft.Register(TriggerExit);
                Sensor.SetLocationComponent(Entity.Location);
                Sensor.SetEnabled();
            }
        }
        #endregion

        #region Guarded.IGuardedReciver

        public void SetIsGuarded()
        {
            LoggingBase<IComponent>.Assert(this, !isCurrentlyGuarded, "SetIsGuarded call came in, but we thought we were guarded already?");
            isCurrentlyGuarded = true;
        }

        public void SetIsNotGuarded(Entity killer)
        {
            LoggingBase<IComponent>.Assert(this, this.isCurrentlyGuarded, "SetIsNotGuarded call came in, but we didn't think we were guarded?");
            isCurrentlyGuarded = false;

            // In multiplayer, losing the last guard only clears the guarded flag and the normal
            // timed capture applies. In single player the sector changes hands at once: it goes to
            // the killer's owner if that owner is human or whitelisted, and otherwise to
            // OwnerEn.SinglePlayer, including when there is no killer because a guard was
            // destroyed.
            if (!ServerUtils.CurrentSceneInfo.IsMultiplayer())
            {
                var newOwner = killer != null && (killer.Owner.IsHuman() || this.whitelistedAIPlayers.Contains(killer.Owner))
                    ? killer.Owner
                    : OwnerEn.SinglePlayer;

                // Resetting to Owned before the owner change drops any steal in progress.
                State = FlagState.Owned;
                
                sector.Owner = newOwner;
            }
        }

        #endregion

        private void OwnerChanged(Sector sector, OwnerEn newOwner)
        {
            // The notification manager is looked up for the old owner before Entity.Owner is
            // overwritten, so the SectorLost notice goes to the side that lost the sector.
            NotificationManager notificationManager = ManagerComponent<NotificationManager>.GetInstance(Entity.Owner, false);
            if (notificationManager != null)
            {
                notificationManager.Notify(NotificationType.SectorLost, Entity);
            }
            Entity.Owner = newOwner;
        }

        private void TriggerEnter(PhxStimulus stimulus)
        {
            var e = stimulus.Entity;
            if (e == null)
                return;

            // guards of this pole don't count as capturers

            var guard = e.Cmp<Guard>();
            if (guard != null && guard.GuardThis.Contains(Entity))
                return;

            var owner = e.Owner;
            var cbt = e.Cmp<Combat>();
            // Only living, threatening combat units with a valid owner count; entities without
            // Combat are ignored entirely.
            if (owner != OwnerEn.Invalid && cbt != null && cbt.Alive && !cbt.NonThreat)
            {
                capturers.Add(e);

                // update blocked state
                // easy shortcut if capturers[0] is already set:
                if (capturers.Count > 1)
                    blocked |= capturers[0].Owner != owner;
                else
                    blocked = IsCaptureBlocked();

                // Deaths are tracked so that a unit which dies inside the radius leaves capturers
                // even though the sensor never reports it leaving.
                cbt.Died.Register1(CapturerDied);
            }
        }

        private void CapturerDied(Combat sender)
        {
            capturers.Remove(sender.Entity);
            blocked = IsCaptureBlocked();
        }


        private void TriggerExit(PhxStimulus stimulus)
        {
            var e = stimulus.Entity;
            if (e == null)
                return;

            
            var cbt = e.Cmp<Combat>();
            if (cbt != null)
            {
                // Any Combat entity that leaves is removed; for units never added, such as this
                // pole's guards or non-threats, Remove just finds nothing.
                capturers.Remove(e);

                // update blocked state
                blocked = IsCaptureBlocked();

                cbt.Died.Unregister(CapturerDied);
            }
        }
        
        private bool IsCaptureBlocked()
        {
            return IsCaptureBlocked(null);
        }

        /// <summary>
        /// Recomputes blocked from scratch. With no capturers it is false. Otherwise it is true if
        /// any capturer's owner differs from capturers[0]'s, or if that owner is an AI missing from
        /// the whitelist; in single player a non-null killer of another owner also blocks. Example:
        /// capturer owners [P1, P1, P2] return true at i = 2.
        /// </summary>
        private bool IsCaptureBlocked(Entity killer)
        {
            var blk = false;

            if (capturers.Count > 0)
            {
                var owner = capturers[0].Owner;
                blk = owner.IsHuman() == false && this.whitelistedAIPlayers.Contains(owner) == false;

                if (!ServerUtils.CurrentSceneInfo.IsMultiplayer() &&
                    killer != null && killer.Owner != owner)
                {
                    return true;
                }

                for (int i = 1; i < capturers.Count; i++)
                {
                    if (capturers[i].Owner != owner)
                        return true;
                }
            }

            return blk;
        }

        public void Update()
        {
            // Capture advances only with at least one capturer, an unblocked group and no living
            // guards. Otherwise the state falls back to Owned, which abandons a steal without
            // touching RemainingCaptureTime.
            if (capturers.Count > 0 && blocked == false && isCurrentlyGuarded == false)
            {
                switch (State)
                {
                    case FlagState.Owned:
                        // A steal starts only when the capturers do not already own the sector,
                        // and the timer restarts at the full secondsToCapture, e.g. 5 seconds.
                        if (capturers[0].Owner != sector.Owner)
                        {
                            // change state
                            State = FlagState.Stealing;
                            RemainingCaptureTime = secondsToCapture;
                            NotificationManager notificationManager = ManagerComponent<NotificationManager>.GetInstance(Entity.Owner, false);
                            if (notificationManager != null)
                            {
                                notificationManager.Notify(NotificationType.SectorAttacked, Entity);
                            } 
                        }
                        break;
                    case FlagState.Stealing:
                        // If the sector owner is now first in the list, the steal is abandoned.
                        if (capturers[0].Owner == sector.Owner)
                        {
                            // change state
                            State = FlagState.Owned;
                        }
                        else
                        {
                            RemainingCaptureTime -= AI.DeltaTime;
                            // Example: with secondsToCapture 5 and a DeltaTime of 0.1, the owner
                            // changes on about the 50th Update of uninterrupted stealing.
                            if (RemainingCaptureTime <= 0)
                            {
                                // change state
                                State = FlagState.Owned;
                                sector.Owner = capturers[0].Owner;
                            } 
                        }
                        break;
                }
            }
            else
            {
                // Someone ninja'ed our spot
                State = FlagState.Owned;
            }
        }
    }
}
