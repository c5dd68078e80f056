using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// Provides a ring menu depending on properties that are being synchronized from the server.
    /// </summary>
    [RPCTarget]
    public class UnitActionProviderClient : RingMenuProviderClient, ISynchDataUpdate
    {
        [SynchFrom(29010)]
        private Template[] menu;

        public void OnAfterPropertySynch()
        {
            // The whole ring menu is replaced from the synced array on every sync.
            this.SetNewRingMenu(menu);
        }
    }
}
