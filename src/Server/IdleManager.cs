/*
 * Receives idle reports from clients and raises PlayerIdled, with the seconds idle and whether the
 * player has done anything, on the sending player's manager if one exists.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class IdleManager : ManagerComponent<IdleManager>      
    {
        public IdleManager()
        {
        }
        public EventRegistrar<System.Action<float, bool>, float, bool> PlayerIdled { get { return new EventRegistrar<System.Action<float, bool>, float, bool>(this, "PlayerIdled"); } }

        [RPCTarget]
        static void Idled(float secondsIdle, bool hasDoneAnything, Player sendingPlayer)
        {
            var manager = GetInstance(sendingPlayer.Owner, true);
            if (manager != null)
            {
                manager.PlayerIdled.Raise(secondsIdle, hasDoneAnything);
            }
        }
    }
}
