/*
 * Flags for where a menu item shows; All is -1, which sets every bit.
 */
using System;

namespace Seltalia.Shared
{
    [Flags]
    public enum MenuItemAvailable
    {
        All = -1,
        RingMenu = 1,
        ActionPanel = 1<<1
    }
}
