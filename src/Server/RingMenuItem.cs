/*
 * Base ring-menu entry with a tier gate and research dependencies. OnClick is the RPC entry point:
 * it calls the overridable OnClickImpl and shows a popup to the sending player only when the
 * returned context is valid, so an empty context means there is nothing to report.
 * DependenciesFulfilled first checks the owner's throne-room tier against Tier. It then checks
 * that the owner's RingMenuManager item for every dependency is Done.
 */
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(LocaName))]
    [Once]
    public class RingMenuItem : IComponent, IValidatableObject
    {
        [Persist]
        [Description("Horde throne room tier necessary to show this menu (0 -> all, 1 -> starting level, 2 -> first upgrade..)")]
        [Synch]
        private int tier;

        [Persist]
        [Synch]
        [Constant]
        private ActionButtonCategory category;

        [Hidden]
        [Persist]
        [Constant]
        [Synch]
        private ActionButtonOverlay overlay;

        [Persist]
        [Constant]
        [Synch]
        [Description("The player needs to research these items first before this one is possible.")]
        [NoSceneTemplates]
        [AllowNew(AssetNameHint = "New RingMenuItem")]
        [EvilRequireComponent(typeof(ResearchItem))]
        public EntityTemplate[] Dependencies = new EntityTemplate[0];

        [Hidden]
        [Persist]
        [Synch]
        [Constant]
        private MenuItemAvailable menuItemAvailable = MenuItemAvailable.RingMenu | MenuItemAvailable.ActionPanel;

        [Persist]
        public PlayerFaction Faction = PlayerFaction.Any;

        public Entity Entity { get; private set; }

        public int Tier {
            get { return tier; }
            set { this.Set(ref tier, value); }
        }

        [RPCTarget]
        public void OnClick(Player sendingPlayer, RingMenuProvider provider)
        {
            LocaContext context = OnClickImpl(provider);
            if (context.Valid)
            {
                RPopup.Add(sendingPlayer, context);
            }
        }

        protected virtual LocaContext OnClickImpl(RingMenuProvider provider)
        {
            return LocaContext.Null;
        }

        public bool DependenciesFulfilled()
        {
            RingMenuManager rmm = RingMenuManager.GetInstance(Entity.Owner);
            ThroneRoom tr = World.CmpList<ThroneRoom>(Entity.Owner).FirstOrDefault();
            // Without a throne room the tier counts as 0, so only items with Tier 0 pass. At tier
            // 2, items with Tier 0 to 2 pass.
            int tierCurrent = (tr != null ? tr.Tier : 0);
            if (tierCurrent < Tier)
            {
                return false;
            }
            for (int i = 0; i < Dependencies.Length; i++)
            {
                if (!rmm.GetItem(Dependencies[i]).Done)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The base item is always Done, so a dependency on a plain item never blocks. Subclasses
        /// may override this.
        /// </summary>
        public virtual bool Done {
            get { return true; }
        }
    }
}
