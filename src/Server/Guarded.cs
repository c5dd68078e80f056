/*
 * Tracks the combat units guarding an entity and tells that entity's IGuardedReciver components
 * when it becomes guarded or loses its last guard. Guards come from the persisted list or from
 * AddGuard. Each one is linked both ways: a Guard component points back, and this component
 * subscribes to the guard's death and destruction. When the last guard dies or is destroyed,
 * receivers get SetIsNotGuarded with the killer's entity, or null if there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(Guarded.IGuardedReciver))]
    public class Guarded : IComponent, IComponentCreationCallback
    {
        [Description("Internal state: Are we currently guarded?")]
        [Persist][Hidden]
        bool isCurrentlyGuarded;

        [Description("List of entities guarding this entity. They can either be pre-placed, or added by code (FlagPoleGuardSpawner, MakeUnitAGuard, ...)")]
        [Persist][ExpectedSceneChanged][NoAllowNull]
        List<Combat> guards = new List<Combat>();

        public Entity Entity { get; private set; }


        #region IComponentCreationCallback

        public void OnEndCreate(bool isNewCreated)
        {
            // Registration and the initial notification happen only on first creation.
            if (isNewCreated && guards.Count > 0)
            {
                // register guards & figure out whether we are currently guarded
                for (int i = guards.Count - 1; i >= 0; i--)
                {
                    var guard = guards[i];

                    if (guard == null)
                    {
                        LoggingBase<IComponent>.Fail(this, "Invalid guard #{0}: Guard is null", i);
                        guards.RemoveAt(i);
                        continue;
                    }

                    var guardCmp = guard.Entity.CmpOrAdd<Guard>();
                    if (guardCmp == null)
                    {
                        LoggingBase<IComponent>.Fail(this, "Invalid guard #{0} '{1}': Could not give it Cmp<Guard>. Surely that's impossible.", i, guard);
                        guards.RemoveAt(i);
                        continue;
                    }

                    RegisterGuard(guard, true);
                }
                
                // Receivers are notified only if the entity was not already marked guarded and at
                // least one valid guard survived the checks.
                if (!this.isCurrentlyGuarded && guards.Count > 0)
                {
                    SetIsGuarded();
                } 

            }
        }
        #endregion


        public void AddGuard(Combat guardCbt)
        {
            LoggingBase<IComponent>.Assert(this, !guards.Contains(guardCbt), "Adding guard entity {0} that was already listed as a guard!", guardCbt);

            LoggingBase<IComponent>.Assert(this, Combat.IsAlive(guardCbt.Entity), "Adding guard entity {0} that is not alive", guardCbt);

            guards.Add(guardCbt);

            // Before the entity is initialized the guard is only listed; OnEndCreate registers the
            // listed guards on first creation.
            if (Entity.IsInitialized(this))
            {
                RegisterGuard(guardCbt, true);
                if (isCurrentlyGuarded == false)
                {
                    SetIsGuarded();
                } 
            }
        }

        void SetIsGuarded()
        {
            isCurrentlyGuarded = true;
            NotifyReceivers();
        }

        void NotifyReceivers()
        {
            NotifyReceivers(null);
        }

        void NotifyReceivers(Entity killer)
        {
            // Every IGuardedReciver on the entity gets the same call, chosen from
            // isCurrentlyGuarded at the time of the call.
            foreach (var recv in Entity.CmpList<IGuardedReciver>())
            {
                if (isCurrentlyGuarded)
                {
                    recv.SetIsGuarded();
                }
                else
                {
                    recv.SetIsNotGuarded(killer);
                }
            }
        }

        /// <summary>
        /// Passing true links the guard to this entity and subscribes to its death and destruction;
        /// passing false undoes all three and asserts the back-link existed.
        /// </summary>
        void RegisterGuard(Combat guardCbt, bool register)
        {
            LoggingBase<IComponent>.Assert(this, guardCbt.Entity != Entity, "We should guard ourself?");

            if (register)
            {
                guardCbt.Entity.CmpOrAdd<Guard>().GuardThis.Add(Entity);
                guardCbt.Died.Register(OnGuardDied);
                guardCbt.Entity.OnBeforeDestroyed.Register(OnGuardDestroyed);
            }
            else
            {
                guardCbt.Entity.OnBeforeDestroyed.Unregister(OnGuardDestroyed);
                guardCbt.Died.Unregister(OnGuardDied);
                var removeSuccessful = guardCbt.Entity.CmpOrAdd<Guard>().GuardThis.Remove(Entity);
                LoggingBase<IComponent>.Assert(this, removeSuccessful, "Logic fail, could not remove guarded from guard '{0}'", guardCbt);
            }

        }

        void OnGuardDestroyed(Entity entity)
        {
            // A destroyed guard has no killer, so receivers get null; FlagPole in single player
            // then gives the sector to OwnerEn.SinglePlayer.
            RemoveGuard(entity.Combat, null);
        }

        void OnGuardDied(Combat victim, Combat killer)
        {
            RemoveGuard(victim, killer);
        }

        void RemoveGuard(Combat guard, Combat killer)
        {
            // Unregistering both handlers first means a guard that dies and is later destroyed is
            // removed only once.
            RegisterGuard(guard, false);
            var removeSuccessful = guards.Remove(guard);
            LoggingBase<IComponent>.Assert(this, removeSuccessful, "Logic fail, could not remove guard '{0}' from list of guards", guard);
            // Receivers hear only of the transition from guarded to unguarded, e.g. when the third
            // of three guards falls.
            if (isCurrentlyGuarded && guards.Count == 0)
            {
                isCurrentlyGuarded = false;
                NotifyReceivers(killer == null ? null : killer.Entity);
            }
        }

        /// <summary>
        /// Allows to be guarded. Components (such as treasure chests) that support being guarded can listen
        /// to this
        /// </summary>
        public interface IGuardedReciver
        {
            void SetIsGuarded();
            void SetIsNotGuarded(Entity killer);
        }
    }
}
