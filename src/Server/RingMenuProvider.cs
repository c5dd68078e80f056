/*
 * Resolves a persisted list of ring-menu templates, in order, into the owner's RingMenuItem
 * instances through the owner's RingMenuManager.
 */
using Seltalia.Shared;
using System.Collections.Generic;

namespace Seltalia.Server
{
    public class RingMenuProvider : IComponent, IValidatableObject
    {
        [Persist]
        [Synch]
        [AllowNew]
        [EvilRequireComponent(typeof(RingMenuItem))]
        public EntityTemplate[] ringMenu = new EntityTemplate[0];

        public Entity Entity { get; private set; }

        public System.Collections.Generic.IEnumerable<RingMenuItem> GetRingMenu()
        {
            RingMenuManager rmm = RingMenuManager.GetInstance(Entity.Owner);
            if (rmm != null)
            {
                for (int i = 0; i < ringMenu.Length; i++)
                {
                    // Runs lazily: nothing is looked up until the result is enumerated, and a
                    // template without an item yields null in its slot.
                    yield return rmm.GetItem(ringMenu[i]);
                }
            }

        }
    }
}
