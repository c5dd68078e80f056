/*
 * Fires its script with a resource value whenever the chosen resource of the owner changes. Init
 * picks the manager that holds that resource and registers OnResourceChanged on its change event,
 * and DeInit unregisters from the same kind of manager. OnResourceChanged reads the current amount
 * back from that manager, rounding gold, mana and evilness to integers. WorkShopPoints and Beer
 * have no case in Init, so nothing subscribes for them.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Player")]
    public class PlayerResourceTrigger : ScriptTrigger
    {
        public enum ResourceTypeEnum : byte
        {
            Gold,
            Mana,
            WorkShopPoints,
            Beer,
            Evilness,
            FocusPoints,
        }

        [Persist, Constant]
        OwnerEn owner;

        [Persist, Constant]
        ResourceTypeEnum resourceType;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // Each case returns right after registering, so one trigger subscribes to at most one
            // manager. A null manager leaves the trigger silent.
            switch (resourceType)
            {
                case ResourceTypeEnum.Gold:
                    TreasureManager tm = TreasureManager.GetInstance(owner);
                    if (tm != null)
                    {
                        tm.CurrencyChanged.Register(OnResourceChanged);
                    }
                    return;

                case ResourceTypeEnum.Mana:
                    SpellManager sm = SpellManager.GetInstance(owner);
                    if (sm != null)
                    {
                        sm.CurrencyChanged.Register(OnResourceChanged);
                    }
                    return;

                case ResourceTypeEnum.Evilness:
                    EvilnessManager em = EvilnessManager.GetInstance(owner, true);
                    if (em != null)
                    {
                        em.OnEvilnessGained.Register(OnResourceChanged);
                    }
                    return;
                case ResourceTypeEnum.FocusPoints:
                    // Both the current and the maximum change are watched. A change of the maximum
                    // alone therefore also fires, and still reports the current points.
                    ImpersonateManager im = ImpersonateManager.GetInstance(owner, true);
                    if (im != null)                  
                    {
                        im.FocusPointsChanged.Register(OnResourceChanged);
                        im.FocusPointsMaxChanged.Register(OnResourceChanged);
                    }
                    return;
            }
        }

        /// <summary>
        /// Mirrors Init case by case, resolving the manager from the same owner and resource type.
        /// Managers that fail IsValid are skipped rather than unregistered.
        /// </summary>
        public override void DeInit()
        {
            switch (resourceType)
            {
                case ResourceTypeEnum.Gold:
                    TreasureManager tm = TreasureManager.GetInstance(owner);
                    if (tm.IsValid())
                        tm.CurrencyChanged.Unregister(OnResourceChanged);
                    break;

                case ResourceTypeEnum.Mana:
                    SpellManager sm = SpellManager.GetInstance(owner);
                    if (sm.IsValid())
                        sm.CurrencyChanged.Unregister(OnResourceChanged);
                    break;

                case ResourceTypeEnum.Evilness:
                    EvilnessManager em = EvilnessManager.GetInstance(owner, true);
                    if (em.IsValid())
                        em.OnEvilnessGained.Unregister(OnResourceChanged);
                    break;
                case ResourceTypeEnum.FocusPoints:
                    ImpersonateManager im = ImpersonateManager.GetInstance(owner, true);
                    if (im.IsValid())
                    {
                        im.FocusPointsChanged.Unregister(OnResourceChanged);
                        im.FocusPointsMaxChanged.Unregister(OnResourceChanged);
                    }
                    break;
            }
            base.DeInit();
        }

        /// <summary>
        /// Runs for every registered event and builds one value from the amount held at that
        /// moment. For example, a gold total of 12.6 becomes 13 through RoundToInt, while focus
        /// points are passed on as they are.
        /// </summary>
        public void OnResourceChanged()
        {
            TriggeringResourceValue resourceValue;
            switch (resourceType)
            {
                case ResourceTypeEnum.Gold:
                    // The manager is fetched again here instead of being kept from Init.
                    TreasureManager tm = TreasureManager.GetInstance(owner);
                    resourceValue = new TriggeringResourceValue(tm.Current.RoundToInt());
                    break;

                case ResourceTypeEnum.Mana:
                    SpellManager sm = SpellManager.GetInstance(owner);
                    resourceValue = new TriggeringResourceValue(sm.Mana.RoundToInt());
					break;

                case ResourceTypeEnum.Evilness:
                    EvilnessManager em = EvilnessManager.GetInstance(owner, true);
                    resourceValue = new TriggeringResourceValue(em.Evilness.RoundToInt()); 
                    break;
                
                case ResourceTypeEnum.FocusPoints:
                    ImpersonateManager im = ImpersonateManager.GetInstance(owner, true);
                    resourceValue = new TriggeringResourceValue(im.FocusPoints);
                    break;

                // Reached only for resource types without a case, which Init never subscribes, and
                // then the value is 0.
                default:
                    resourceValue = new TriggeringResourceValue(0);
                    break;
            }

            DoTrigger(resourceValue);
        }
    }
}
