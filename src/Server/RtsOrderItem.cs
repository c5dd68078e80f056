/*
 * Ring-menu item that adds a persisted, synchronized order type to the base item.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class RtsOrderItem : RingMenuItem
    {
        [Synch]
        [Persist]
        private OrderType order;
    }
}
