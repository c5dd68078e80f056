/*
 * Ring menu item type that adds no fields or behaviour to RingMenuItem.
 */
using UnityEngine;

namespace Seltalia.Server
{
    public class FillRoomItem : RingMenuItem
    {
        public FillRoomItem()
        {
        }
    }
}
