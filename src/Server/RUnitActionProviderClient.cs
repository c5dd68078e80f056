/*
 * Remote stub class for UnitActionProviderClient that declares no send methods, only a
 * constructor.
 */
using kv=Seltalia.Internal.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [RemoteStubForAttribute("UnitActionProviderClient")]
    public class RUnitActionProviderClient
    {
        public RUnitActionProviderClient()
        {
        }
    }
}
