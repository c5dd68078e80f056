namespace Seltalia.Server{
using Seltalia.Shared;

/// <summary>
/// Marks a component that is synched to the clients.
/// </summary>
public interface IComponentSynch
{
}

/// <summary>
/// A component that the AI updater ticks while it is on an entity (WorldImpl registers it).
/// </summary>
public interface IComponentUpdate : IUpdate
{
}

}
