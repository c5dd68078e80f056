/*
 * Server lifecycle states in one byte, from PreBoot through shutdown and missing host.
 */
namespace Seltalia.Shared{
public enum ServerState : byte 
{
    PreBoot,
    BootingStarted,
    BootingFinished,
    BootingError,
    WaitForClients,
    GameHasStarted,
    ShutdownStarted,
    ShutdownFinished,
    HostMissing
}

}
