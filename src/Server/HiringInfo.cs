/*
 * Holds a unit's hiring cost, focus point cost and spawn index, and keeps the owner's focus point
 * total in step. It adds its points to the owner's ImpersonateManager on creation and moves them
 * between managers when the owner changes. It gives them back on Dispose, and the setter applies
 * only the difference. The static helpers read the template defaults when no instance exists yet.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [RPCTarget]
    public class HiringInfo : IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
    {
        [Persist]
        [Constant]
        [Description("Cost in gold to hire the unit from the throne room.")]
        private float hiringCost = 100;

        [Persist]
        [Synch]
        [Description("Amount of focus points this unit costs to hire.")]
        [Buffable]
        private int focusPoints = 1;

        [Synch]
        [Persist]
        [Constant]
        [MonsterSpawnIndex]
        public int MonsterSpawnIndex = -1;

        #region IComponent Implementations

        public Entity Entity { get; private set; }

        public float HiringCost
        {
            get { return hiringCost; }
        }

        /// <summary>
        /// A new registrar is built on each access, all for the same named event with no fixed
        /// sender.
        /// </summary>
        public static EventRegistrar<EventManager.SenderOnly<HiringInfo>, HiringInfo> OnFocusPointsChanged
        {
            get { return new EventRegistrar<EventManager.SenderOnly<HiringInfo>, HiringInfo>(null, "OnFocusPointsChanged");}
        }

        public int FocusPoints
        {
            get { return focusPoints; }
            set
            {
                // Only the difference is sent to the manager; going from 1 to 3 adds 2 and raises
                // the event once.
                int change = value - focusPoints;
                focusPoints = value;
                if (change != 0)
                {
                    var impersonateManager = Entity.GetManager<ImpersonateManager>(false);
                    if (impersonateManager != null) impersonateManager.FocusPoints += change;
                    OnFocusPointsChanged.Raise(this);
                }
            }
        }

        public static int GetFocusPoints(EntityTemplate template)
        {
            // A null template or one without this component counts as 0 focus points.
            if (template == null) return 0;
            IComponentTemplate component = template.Cmp<HiringInfo>();

            return component == null ? 0 : component.GetDefaultValue<int>("FocusPoints");
        }

        public static float GetEffectiveHiringCost(EntityTemplate template, OwnerEn owner)
        {
            IComponentTemplate component = template.Cmp<HiringInfo>();

            if(component == null) return 0;

            // Returns the template's default HiringCost, or 0 when the template has no HiringInfo.
            return component.GetDefaultValue<float>("HiringCost");
        }

        public void OnEndCreate(bool isNewCreated)
        {
            // Only new entities add their points and subscribe to owner changes.
            if (isNewCreated)
            {
                ImpersonateManager im = Entity.GetManager<ImpersonateManager>(false);
                if (im != null) im.FocusPoints += focusPoints;

                Entity.OnOwnerChanged.Register(OnOwnerChanged);
            }
        }

        private void OnOwnerChanged(Entity entity, OwnerEn oldOwner)
        {
            // Points move from the old owner's manager to the new one, so the same unit is never
            // counted for both.
            ImpersonateManager imOld = ManagerComponentHelper.GetInstance<ImpersonateManager>(oldOwner, false);
            if (imOld != null) imOld.FocusPoints -= focusPoints;

            ImpersonateManager im = Entity.GetManager<ImpersonateManager>(false);
            if (im != null) im.FocusPoints += focusPoints;
        }

        public void Dispose()
        {
            ImpersonateManager im = Entity.GetManager<ImpersonateManager>(false);
            // Gives the points back to the owner's manager when the component is disposed.
            if (im != null) im.FocusPoints -= focusPoints;
        }

        #endregion
    }
}
