/*
 * Script action that adds a ring menu item template to one of two per-player lists held by the
 * player's RingMenuManager, or removes it from that list. The list enum picks which manager method
 * is called, and the operation enum becomes the boolean add flag passed to it.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Player")]
    public class ChangeRingMenuItemList : ScriptActionImmediate
    {
        public enum MenuItemList : byte {
            Blacklist,
            AlreadyResearched
        }

        public enum ListOperation : byte{
            Add,
            Remove
        }

        [NoAllowNull, Constant, EvilRequireComponent(typeof(RingMenuItem)), Persist]
        EntityTemplate ringMenuItem;

        [Persist, Constant]
        OwnerEn player;

        [Persist, NoAllowNull, Constant]
        MenuItemList list;

        [NoAllowNull, Constant, Persist]
        ListOperation addOrRemove;
        
        public override void Perform (ScriptActivity parent)
        {
            // Fails the activity instead of passing a null template on to the manager.
            if(ringMenuItem == null) {
                parent.Fail("RingMenuItem to change not defined");
                return;
            }

            switch(list)
            {
                case MenuItemList.Blacklist:
                    ManagerComponent<RingMenuManager>.GetInstance(player).ModifyBlacklist(ringMenuItem, addOrRemove == ListOperation.Add);
                break;
                case MenuItemList.AlreadyResearched:
                    // Templates changed on the researched list are expected to carry a
                    // ResearchItem component; this check is reported through the variable
                    // container's parent rather than through parent directly.
                    parent.VariableContainer.Parent.Assert(ringMenuItem.Has<ResearchItem>(), "You tried to add the Non-ResearchItem {0} to the researched list", ringMenuItem);
                    ManagerComponent<RingMenuManager>.GetInstance(player).ModifyAlreadyResearched(ringMenuItem, addOrRemove == ListOperation.Add);
                break;
            }

            
        }
    }
}
