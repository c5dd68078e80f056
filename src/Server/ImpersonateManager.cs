/*
 * Holds an owner's focus points and their maximum, both synchronized and persisted, and raises
 * change events when either value actually changes. On first creation it applies a buff from
 * noFocusPointBuffTemplate when one is set.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class ImpersonateManager : ManagerComponent<ImpersonateManager>, IComponentCreationCallback      
    {
        
        [Synch]
        [Hidden]
        [Persist]
        int focusPoints = 0;
        /// <summary>
        /// Buffable and additive. FocusPointsMaxChanged fires only when ServerUtils.Set reports a
        /// change.
        /// </summary>
        [Buffable]
        [Additive]
        public float FocusPointsMax
        {
            get { return focusPointsMax; }
            set 
            {
                if (ServerUtils.Set(this, 24003, ref focusPointsMax, value))
                {
                    FocusPointsMaxChanged.Raise();
                }
            }
        }
        [Synch]
        [Hidden]
        [Persist]
        float focusPointsMax = 15f;
        [EvilRequireComponent(typeof(Buff))]
        [Persist]
        EntityTemplate noFocusPointBuffTemplate;

        public ImpersonateManager()
        {
        }

        /// <summary>
        /// Setting an equal value does nothing. Until the entity counts this component as
        /// initialized, a new value is stored without raising FocusPointsChanged or marking it
        /// dirty.
        /// </summary>
        public int FocusPoints { get { return focusPoints; }
            set
            {
                if (focusPoints == value)
                {
                    return;
                }
                focusPoints = value;
                if (Entity.IsInitialized(this))
                {
                    FocusPointsChanged.Raise();
                    Dirty_ImpersonateManager.FocusPoints(this, value);
                }
            }
        }

        public EventRegistrar FocusPointsChanged { get { return new EventRegistrar(this, "FocusPointsChanged"); } }
        public EventRegistrar FocusPointsMaxChanged { get { return new EventRegistrar(this, "FocusPointsMaxChanged"); } }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated && noFocusPointBuffTemplate != null)
            {
                Buff.Create(Entity, noFocusPointBuffTemplate);
            }
        }
    }
}
