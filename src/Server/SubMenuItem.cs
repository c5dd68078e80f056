/*
 * Ring-menu item subclass with no members beyond RingMenuItem.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SubMenuItem : RingMenuItem
    {
    }
}
