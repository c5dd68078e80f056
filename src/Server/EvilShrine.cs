/*
 * Runs a single timed resurrection at a shrine. StartResurrection puts the entity on the shrine,
 * blocks picking it up and occupies the first workplace of the shrine's Workstation, if it has
 * one. It then schedules OnResurrectionFinished with the entity as cookie. When the event fires,
 * StopResurrecting revives the entity with revivePercent, releases the workplace and the pickup
 * block, and moves it to the respawn point. CancelResurrecting removes the event and stops without
 * reviving. Starting a second resurrection, or disposing the shrine, destroys the entity still in
 * progress. The synched finish time and total duration let clients show progress.
 */
using System;
using System.Linq;
using Seltalia;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class EvilShrine : IDisposable, IComponent, IComponentCreationCallback
    {
        [Persist]
        [Synch]
        [AllowNull]
        [Hidden]
        private Entity currentlyResurrecting;
        
        [Synch]
        [Hidden]
        [Persist]
        private float timeResurrectionFinishes;
        
        [Hidden]
        [Synch]
        [Persist]
        private float totalResurrectionDuration;

        [Persist]
        private float revivePercent;

        [Persist]
        private bool setRespawnPosition = true;

        [HiddenIf("SetRespawnPosition", "False")] // Can be disabled. Then the skeleton revives here.
        [RelativePosition(OnlyWhenNotPlaying = true)]
        [Persist]
        [AllowSceneViewOnlyTemplate]
        private PosHead respawnPoint;

        public Entity Entity { get; private set; }
        
        public Entity CurrentlyResurrecting
        {
            get
            {
                return currentlyResurrecting;
            }
            private set
            {
                ServerUtils.Set(this, 28560, ref currentlyResurrecting, value);
            }
        }

        private float TimeResurrectionFinishes
        {
            get
            {
                return timeResurrectionFinishes;
            }
            set
            {
                ServerUtils.Set(this, 2860, ref timeResurrectionFinishes, value);
            }
        }

        private float TotalResurrectionDuration
        {
            get
            {
                return totalResurrectionDuration;
            }
            set
            {
                ServerUtils.Set(this, 22376, ref totalResurrectionDuration, value);
            }
        }

        /// <summary>
        /// The share of the running resurrection already done, 0 to 1, as the clients show it; 0
        /// starts the whole duration again.
        /// </summary>
        public float ResurrectionProgress
        {
            set
            {
                // The finish time moves so that the remaining share of the total duration is left.
                // With a total of 20 seconds and value 0.25, it finishes 15 seconds from now. Only
                // this synched time changes; the timed event scheduled by StartResurrection is not
                // touched.
                TimeResurrectionFinishes = AI.Time + (1f - value) * TotalResurrectionDuration;
            }
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                // Convert respawn point to world space in OnEndCreate, needs to be AFTER location is initialized.
                respawnPoint = this.Entity.Location.location * respawnPoint;
            }
        }

        public void StartResurrection(Entity entity, float time)
        {
            Workstation ws = this.Entity.Cmp<Workstation>();
            // The workplace calls below take the first workplace and the first free configuration,
            // so a workstation without any workplace cannot host a resurrection.
            LoggingBase<IComponent>.Assert(this, ws == null || ws.Workplaces.Any(), "Workstation {0} has not a single workplace. Cannot resurrect {1}. Please let Dana investigate.", new object[] { ws, entity });
            // A shrine holds one entity at a time. The previous one is released from the
            // workstation and destroyed, and its pending finish event is removed so it cannot fire
            // for the new entity.
            if (CurrentlyResurrecting.IsValid())
            {
                if (ws != null)
                {
                    ws.SetWorkingHere(CurrentlyResurrecting, false);
                    ws.SetWorking(ws.Workplaces.FirstOrDefault(), false, ws.GetAllFreeWorkplaceConfigurations(CurrentlyResurrecting).First(), CurrentlyResurrecting);
                }

                World.Destroy(CurrentlyResurrecting);
                AI.Updater.RemoveEvent(OnResurrectionFinished);
            }
            CurrentlyResurrecting = entity;
            if (ws != null)
            {
                ws.SetWorkingHere(CurrentlyResurrecting, true);
                ws.SetWorking(ws.Workplaces.FirstOrDefault(), true, ws.GetAllFreeWorkplaceConfigurations(CurrentlyResurrecting).First(), CurrentlyResurrecting);
            }
            // PreventPicking is a counter. It is raised here and lowered once in StopResurrecting,
            // so the entity cannot be picked up while it lies on the shrine.
            if (entity.Pickup != null)
            {
                entity.Pickup.PreventPicking.Increment();
            }
            entity.Location.location = this.Entity.Location.location;
            this.TimeResurrectionFinishes = AI.Time + time;
            this.TotalResurrectionDuration = time;
            // The entity is stored as the event's cookie, so the callback stops exactly the entity
            // that was scheduled.
            AI.Updater.AddTimedEvent(this.OnResurrectionFinished, time).Cookie = CurrentlyResurrecting;
        }

        private void OnResurrectionFinished(float timeLeft, Updater.TimedEvent timedEvent)
        {
            Entity entity = (Entity)timedEvent.Cookie;
            // An entity destroyed during the wait is skipped, and the shrine stays as it is.
            if (!entity.IsValid())
            {
                return;
            }

            StopResurrecting(entity, true);
        }

        private void StopResurrecting(Entity e, bool revive)
        {
            Workstation ws = this.Entity.Cmp<Workstation>();
            if (ws != null)
            {
                ws.SetWorkingHere(e, false);
                var workplacesPerEntity = ws.GetAllFreeWorkplaceConfigurations(e);
                // Releasing the workplace is skipped when no free configuration is returned, which
                // keeps First from running on an empty list.
                if (workplacesPerEntity.Count > 0)
                {
                    ws.SetWorking(ws.Workplaces.First(), false, workplacesPerEntity.First(), e);
                }
            }
            if (revive && e.Combat != null)
            {
                e.Combat.Revive(this.revivePercent);
            }
            if (e.Pickup != null)
            {
                e.Pickup.PreventPicking.Decrement();
            }
            // respawnPoint is already in world space from OnEndCreate. Without a respawn position,
            // a revived entity stays on the shrine where StartResurrection placed it.
            if (revive && this.setRespawnPosition)
            {
                e.Location.location = this.respawnPoint;
            }
            // The shrine is freed only when the stopped entity is still the current one.
            if (CurrentlyResurrecting == e)
            {
                CurrentlyResurrecting = null;
                this.TimeResurrectionFinishes = 0;
            }
        }

        public void CancelResurrecting()
        {
            Entity currentlyResurrecting = this.CurrentlyResurrecting;
            if (!currentlyResurrecting.IsValid())
            {
                return;
            }
            // The event is removed before stopping, so it cannot revive the entity later.
            AI.Updater.RemoveEvent(OnResurrectionFinished);
            this.StopResurrecting(currentlyResurrecting, false);
        }

        public void Dispose()
        {
            if (CurrentlyResurrecting.IsValid())
            {
                World.Destroy(CurrentlyResurrecting);
            }
        }

        /// <summary>
        /// Reports space only while no entity reference is stored.
        /// </summary>
        public bool HasSpace()
        {
            return this.CurrentlyResurrecting == null;
        }
    }
}
