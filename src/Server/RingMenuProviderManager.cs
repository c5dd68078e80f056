/*
 * Ring-menu provider subclass that adds no members to RingMenuProvider.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class RingMenuProviderManager : RingMenuProvider
    {
    }
}
